/*
 * Runs a lead-capture contact page. On first load it tracks the visit, keeps the visit ID in
 * ViewState, Session, a hidden field and cookies, records the page view, fills the county list,
 * and may redirect to a page variation or emit a tracking pixel. On submit it cleans the phone
 * number, validates the form, and checks for duplicates outside test mode. It then records the
 * contact attempt with a success flag. Last, it either redirects to the billing step, passing an
 * encrypted visit ID and the original query string, or shows the error text.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

public partial class _Default : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState

{
    /// <summary>
    /// This ID is sent to TrackPageVisit and InsertContactInfo, written to hPageID, and passed on
    /// as the fpid query value in both redirects.
    /// </summary>
    public int iPageID = 196;
    //iPageID contains the page ID and needs to be set EVERYTIME we add yet another lead page following this template
    protected void Page_Load(Object sender, EventArgs e)
    {
        if (!Page.IsPostBack)

        {

            string qsWVID = HttpContext.Current.Request.QueryString["wvid"];
            if (!string.IsNullOrEmpty(qsWVID))
            {
                // The match is on any substring, so a value such as "130" also triggers this
                // redirect.
                if (qsWVID.Contains("13"))

                {
                    //check if wvid=13, redirect without it for SEO
                    var queryParams = System.Web.HttpUtility.ParseQueryString(HttpContext.Current.Request.QueryString.ToString());
                    queryParams.Remove("wvid");
                    string strNewURL  = HttpContext.Current.Request.Path + "?" + queryParams;

                    // The one-argument Redirect ends the response, so none of the tracking below
                    // runs for this request.
                    Response.Redirect(strNewURL);
             
                }
                
            }

            string rplp_v_ID;


            rplp_v_ID = Functions.GetCookieValue(Request, "rplp_f_v_ID");

            // The session ID goes into ViewState and into the hidden field so the page and its
            // postbacks share one identifier.
            ViewState["SessionID"] = Session.SessionID;
            hSessionID.Value = ViewState["SessionID"].ToString();
            //INSERT INTO VISITS

            DataTable dt = Functions.TrackVisit(hVersionID.Value, ViewState["SessionID"].ToString(), Request.ServerVariables["HTTP_REFERER"], Request.ServerVariables["REMOTE_HOST"],
                    Request.ServerVariables["HTTP_USER_AGENT"], rplp_v_ID, Request.ServerVariables["QUERY_STRING"], Request.QueryString);

            // When tracking returns no row, the visit ID falls back to 0 in all three stores, so
            // later Convert.ToInt32 calls get 0 instead of failing.
            if (dt.Rows.Count > 0)

            {
                ViewState["VisitID"] = dt.Rows[0]["VisitID"];
                hVisitID.Value = dt.Rows[0]["VisitID"].ToString();
                Session["VisitID"] = dt.Rows[0]["VisitID"];

            }
            else

            {
                ViewState["VisitID"] = 0;
                hVisitID.Value = "0";
                Session["VisitID"] = 0;
        }

             // The first-visit cookie is written only when no earlier one came back. The
             // current-visit cookie is refreshed on every load. The fallback 0 becomes "0", which
             // has length 1, so it is saved as well.
             if ((rplp_v_ID == string.Empty) & (ViewState["VisitID"].ToString().Length > 0))

             {
                    Functions.SaveCookie(Response, "rplp_f_v_ID", ViewState["VisitID"].ToString());
             }

             if (ViewState["VisitID"].ToString().Length > 0)

             {
                    Functions.SaveCookie(Response, "rplp_c_v_ID", ViewState["VisitID"].ToString());
             }
            hPageID.Value = iPageID.ToString();
            Functions.TrackPageVisit(Convert.ToInt32(ViewState["VisitID"]), iPageID, Request.QueryString);

            // Name serves as both text and value, so the saved county is its name. The placeholder
            // is inserted after DataBind because binding replaces the items.
            county.DataSource = Functions.GetCounties();
            county.DataTextField = "Name";
            county.DataValueField = "Name";
            county.DataBind();
            ListItem insListItem = new ListItem("Select County", "");
            county.Items.Insert(0, insListItem);

            //If a variation exists use it.
            if ((Request.QueryString["wvid"] != null))
                {
                    //got a variation ... go to it
                    string strPageVariation = Functions.GetPageVariation(Request.QueryString["wvid"], Functions.PageTypes.ContactPage);

                    // Any variation other than the default page redirects away. For example,
                    // ?wvid=5&AffID=9 with variation x.aspx goes to
                    // x.aspx?fpid=196&wvid=5&AffID=9.
                    if (strPageVariation != "default.aspx")
                    {
                    string strURL = (strPageVariation + "?fpid=" + iPageID.ToString());

                    // Every incoming pair, wvid included, is URL-encoded and appended after fpid.
                    for (int i = 0; i <= Request.QueryString.Count - 1; i++)
                        {
                            strURL += "&" + HttpUtility.UrlEncode(Request.QueryString.GetKey(i)) + "=" + HttpUtility.UrlEncode(Request.QueryString.Get(i));
                        }

                        Response.Redirect(strURL);
                    }

                    //Change LOGO BIG!
                    if (Request.QueryString["wvid"] == "3")
                        {
                            Literal ltrD = (Literal)Header.FindControl("ltrDrop");
                            ltrD.Visible = false;
                        }
                }

            //If a pixel ID was sent, call it.  This WON'T use the pixel logic table, but instead will always call the pixel id that was sent.
            if (Request.QueryString["pid"] != null)
            {
                // In test mode the pixel fires only when tm equals "pixel" in any letter case, and
                // the method then returns. Outside test mode it always fires.
                if (Functions.IsTestMode(Request) == true)
                {
                    if (Request.QueryString["tm"].ToLower() == "pixel")
                    {
                        string strPixel;
                        strPixel = Functions.CallPixel(Request.QueryString["pid"], "Contact", hVersionID.Value, Convert.ToInt32(ViewState["VisitID"]), Request.QueryString["AffID"]);
                        ltrPixel.Text = strPixel;
                        return;
                    }
                }
                else {    //ELSE this is live...place the pixel
                string strPixel ;
                strPixel = Functions.CallPixel(Request.QueryString["pid"], "Contact", hVersionID.Value, Convert.ToInt32(ViewState["VisitID"]), Request.QueryString["AffID"]);
                ltrPixel.Text = strPixel;
                }
            }
        }
    }
    protected void btnSubmit_Click(Object sender, EventArgs e)
    {
        

        // Phonenumbers remove '-' '(' ')' '.' ' '
        string rawPhone = Phone.Text;
        // Strips parentheses, whitespace, hyphens, plus signs and dots, so "(555) 123-4567"
        // becomes "5551234567" before validation sees it.
        string Pattern = @"[\(\)\s\-\+\.]";
        Regex reg = new Regex(Pattern);
        Phone.Text = reg.Replace(rawPhone, "");

        string strPageError = "";
        string strValidationError = "";
        string strMD5Error = "";

        // Validation gets each input paired with its companion control and the errormsg label, and
        // it returns the combined message. An empty result means the form passed.
        strValidationError = Functions.ValidateContactForm(errormsg, Fname, Fname1, LName, LName1, Address1, Address11, Address2, Address21, City, City1, county, County1, Zip, Zip1, Phone, Phone1, Email, Email1);

        strPageError = strValidationError + strMD5Error;

        // The duplicate check runs only outside test mode and only after validation passes. A
        // false result from CheckDuplicatePurchase turns into the duplicate error.
        if (Functions.IsTestMode(Request) == false)
        {
            if (strPageError.Length == 0)
            {
                if (Functions.CheckDuplicatePurchase(Email.Text, "") == false)
                { strPageError = Functions.GetErrorMsg("ValidationDuplicate"); }
            }
        }

        // Every submission is stored: flag 1 with no error, or flag 0 with the error text. A
        // failed insert is only reported, so the redirect or error display still happens.
        try

        {

            if (strPageError.Length == 0)
            {
                Functions.InsertContactInfo(Convert.ToInt32(ViewState["VisitID"]), iPageID, Fname.Text, LName.Text, Address1.Text, Address2.Text, City.Text, county.SelectedValue, Zip.Text, Email.Text, Phone.Text, 1, "");
            }
            else
            {
                Functions.InsertContactInfo(Convert.ToInt32(ViewState["VisitID"]), iPageID, Fname.Text, LName.Text, Address1.Text, Address2.Text, City.Text, county.SelectedValue, Zip.Text, Email.Text, Phone.Text, 0, strPageError);
            }
        }
        catch (Exception ex)
        {
            Functions.SendException(System.IO.Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath), 0, ex, "Sub : btnSubmit_Click");
        }

        if (strPageError.Length == 0)
        {
            string strURL ;
            strURL = "billing_info.aspx?" + "fpid=" + iPageID.ToString();

            //If a variation exists use it.
            if ((Request.QueryString["wvid"] != null))
            {
                //got a variation ... go to it
                string strPageVariation = Functions.GetPageVariation(Request.QueryString["wvid"], Functions.PageTypes.DataPage);
                if (strPageVariation != "billing_info.aspx")

                {
                    strURL = (strPageVariation + "?" + "fpid=" + iPageID.ToString());
                }
            }

            // The visit ID is encrypted with the VisitIDKey app setting and URL-encoded, because
            // it travels in the query string as vid.
            Encryption64 enc = new Encryption64();
            string str_VID = ViewState["VisitID"].ToString();
            strURL += "&vid=" + HttpUtility.UrlEncode(enc.Encrypt(str_VID, System.Configuration.ConfigurationManager.AppSettings["VisitIDKey"]));

            for (int i = 0; i <= Request.QueryString.Count - 1; i++)

            {
                // Any incoming vid is skipped so the freshly encrypted one is the only vid in the
                // URL.
                if (Request.QueryString.GetKey(i)!="vid")
                strURL += ("&" + HttpUtility.UrlEncode(Request.QueryString.GetKey(i)) + "=" + HttpUtility.UrlEncode(Request.QueryString.Get(i)));
            }

            //store that we got here through correct channels so the lead page knows it hassn't been modified.
            Session["RefPage"] = 1;

            // RefPage is set before this call because the redirect ends processing.
            Response.Redirect(strURL);
        }
        else

        {

            // On failure the page stays put and the label, which starts hidden, is made visible
            // with the message.
            errormsg.Text = strPageError;
            errormsg.Style["visibility"] = "visible";
            
        }

    }
}
