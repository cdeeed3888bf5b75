/*
 * Holds the site's shared helpers: database access, cookies, visit and page tracking, page
 * variations, pixel code, contact-form checks, duplicate-purchase checks and exception logging.
 * Every database call goes through Query, which opens a new connection for each call and returns
 * the selected rows as a DataTable. TrackVisit returns the new VisitID, which callers pass on to
 * TrackPageVisit, CallPixel and InsertContactInfo. ValidateContactForm joins one Check result per
 * field, and each failed check looks up its message through GetErrorMsg.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Mono.Data.Sqlite;

// The site's shared helpers: visit tracking, page variations, pixels and the contact form's rules,
// against the SQLite database named by the "Leads" connection string in web.config.
public static class Functions
{
    /// <summary>
    /// GetPageVariation matches these member names as text, so renaming a member changes which
    /// PageVariations rows match.
    /// </summary>
    public enum PageTypes { ContactPage, DataPage }

    // Runs one SQL text with the values as @p0, @p1, ... and returns the rows it selects.
    private static DataTable Query(string sql, params object[] values)
    {
        using (SqliteConnection conn = new SqliteConnection(ConfigurationManager.ConnectionStrings["Leads"].ConnectionString))
        using (SqliteCommand cmd = new SqliteCommand(sql, conn))
        {
            // Value i is bound as @pi, so arguments must come in placeholder order. A null value
            // is sent as SQL NULL.
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            conn.Open();
            DataTable dt = new DataTable();
            using (SqliteDataReader reader = cmd.ExecuteReader())
                dt.Load(reader);
            return dt;
        }
    }

    public static string GetCookieValue(HttpRequest request, string name)
    {
        HttpCookie cookie = request.Cookies[name];
        // A missing cookie yields "" rather than null.
        return cookie == null ? string.Empty : cookie.Value;
    }

    public static void SaveCookie(HttpResponse response, string name, string value)
    {
        HttpCookie cookie = new HttpCookie(name, value);
        // Without an expiry this would be a session cookie. With it, the cookie lasts a year from
        // the server's local time.
        cookie.Expires = DateTime.Now.AddYears(1);
        response.Cookies.Add(cookie);
    }

    public static DataTable TrackVisit(string versionID, string sessionID, string referer, string remoteHost, string userAgent,
        string firstVisitID, string queryString, NameValueCollection query)
    {
        // The insert and last_insert_rowid() run on one connection, so the returned VisitID is
        // this visit's row. A missing AffID key gives null, which is stored as NULL.
        return Query("INSERT INTO Visits (VersionID, SessionID, Referer, RemoteHost, UserAgent, FirstVisitID, QueryString, AffID) " +
            "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7); SELECT last_insert_rowid() AS VisitID",
            versionID, sessionID, referer, remoteHost, userAgent, firstVisitID, queryString, query["AffID"]);
    }

    public static void TrackPageVisit(int visitID, int pageID, NameValueCollection query)
    {
        Query("INSERT INTO PageVisits (VisitID, PageID, QueryString) VALUES (@p0, @p1, @p2)", visitID, pageID, query.ToString());
    }

    public static DataTable GetCounties()
    {
        return Query("SELECT Name FROM Counties ORDER BY Name");
    }

    public static string GetPageVariation(string wvid, PageTypes pageType)
    {
        DataTable dt = Query("SELECT PageName FROM PageVariations WHERE WVID = @p0 AND PageType = @p1", wvid, pageType.ToString());
        if (dt.Rows.Count > 0)
            return dt.Rows[0]["PageName"].ToString();
        // When no variation row matches, a contact page falls back to default.aspx and a data page
        // to billing_info.aspx. If several rows match, only the first is used.
        return pageType == PageTypes.ContactPage ? "default.aspx" : "billing_info.aspx";
    }

    public static bool IsTestMode(HttpRequest request)
    {
        // Any non-empty tm value, even tm=0, turns test mode on.
        return !string.IsNullOrEmpty(request.QueryString["tm"]);
    }

    public static string CallPixel(string pixelID, string pageName, string versionID, int visitID, string affID)
    {
        DataTable dt = Query("SELECT Code FROM Pixels WHERE PixelID = @p0 AND Page = @p1", pixelID, pageName);
        if (dt.Rows.Count == 0)
            return "";
        // The placeholders are replaced in turn. For example, with visitID 42, "{VisitID}" becomes
        // "42", and a null affID removes "{AffID}".
        return dt.Rows[0]["Code"].ToString().Replace("{VisitID}", visitID.ToString())
            .Replace("{VersionID}", versionID).Replace("{AffID}", affID ?? "");
    }

    public static string GetErrorMsg(string name)
    {
        // If no message has this name, Rows is empty and Rows[0] throws during validation.
        return Query("SELECT Message FROM ErrorMessages WHERE Name = @p0", name).Rows[0]["Message"].ToString();
    }

    public static string ValidateContactForm(Label errormsg, TextBox Fname, HtmlGenericControl Fname1, TextBox LName, HtmlGenericControl LName1,
        TextBox Address1, HtmlGenericControl Address11, TextBox Address2, HtmlGenericControl Address21, TextBox City, HtmlGenericControl City1,
        DropDownList county, HtmlGenericControl County1, TextBox Zip, HtmlGenericControl Zip1, TextBox Phone, HtmlGenericControl Phone1,
        TextBox Email, HtmlGenericControl Email1)
    {
        // Joining with + runs every check, so all bad fields are marked in one pass, and "" means
        // the form passed. Zip must be exactly 5 digits and phone exactly 10, so "555-123-4567"
        // fails. These three are not trimmed, so a trailing space also fails.
        return Check(Fname.Text.Trim() != "", Fname1, "ValidationFname")
            + Check(LName.Text.Trim() != "", LName1, "ValidationLName")
            + Check(Address1.Text.Trim() != "", Address11, "ValidationAddress1")
            + Check(City.Text.Trim() != "", City1, "ValidationCity")
            + Check(county.SelectedValue != "", County1, "ValidationCounty")
            + Check(Regex.IsMatch(Zip.Text, @"^\d{5}$"), Zip1, "ValidationZip")
            + Check(Regex.IsMatch(Phone.Text, @"^\d{10}$"), Phone1, "ValidationPhone")
            + Check(Regex.IsMatch(Email.Text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"), Email1, "ValidationEmail");
    }

    // Marks the field's label and returns the named message for a faulty field, or "" for a good one.
    private static string Check(bool valid, HtmlGenericControl label, string errorName)
    {
        if (valid)
        {
            // Removing the class clears an "error" mark left by an earlier postback.
            label.Attributes.Remove("class");
            return "";
        }
        label.Attributes["class"] = "error";
        // The trailing break puts each joined message on its own line.
        return GetErrorMsg(errorName) + "<br />";
    }

    public static bool CheckDuplicatePurchase(string email, string cardNumber)
    {
        // Returns true when no purchase matches, so true means not a duplicate. An empty card
        // number makes the card test false, so only the email is compared.
        return Query("SELECT 1 FROM Purchases WHERE Email = @p0 OR (@p1 <> '' AND CardNumber = @p1)", email, cardNumber).Rows.Count == 0;
    }

    public static void InsertContactInfo(int visitID, int pageID, string fname, string lname, string address1, string address2, string city,
        string county, string zip, string email, string phone, int valid, string error)
    {
        Query("INSERT INTO ContactInfo (VisitID, PageID, Fname, Lname, Address1, Address2, City, County, Zip, Email, Phone, Valid, Error) " +
            "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12)",
            visitID, pageID, fname, lname, address1, address2, city, county, zip, email, phone, valid, error);
    }

    public static void SendException(string pageName, int code, Exception ex, string where)
    {
        // Each call appends one entry stamped with local time in the "u" format. The exception's
        // full text, including its stack trace, can span several lines. HttpContext.Current is
        // needed, so this only works inside a request.
        File.AppendAllText(HttpContext.Current.Server.MapPath("~/App_Data/exceptions.log"),
            string.Format("{0:u} page {1} code {2} in {3}: {4}{5}", DateTime.Now, pageName, code, where, ex, Environment.NewLine));
    }
}
