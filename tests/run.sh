#!/bin/bash
# End-to-end tests: a fresh database, the site started as `make start` does, driven with curl like a browser.
cd "$(dirname "$0")/.."
DB=src/App_Data/Leads.db LOG=src/App_Data/exceptions.log URL=http://127.0.0.1:8080/Default.aspx J=$(mktemp -d)
rm -f $DB $LOG && sqlite3 $DB < src/App_Data/schema.sql || exit 1
cp src/web.config $J && sed -i 's/"CHANGEME"/"TESTKEY1"/' src/web.config
setsid make -s start > $J/site.log 2>&1 &
SITE=$!
trap 'kill -- -$SITE; cp $J/web.config src; rm -rf $J' EXIT
for i in $(seq 60); do curl -sf -o /dev/null $URL && break; sleep 1; done

pass=0 fail=0
result() { if [ $? = 0 ]; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }
sql() { sqlite3 $DB "$1"; }
msg() { sql "SELECT Message FROM ErrorMessages WHERE Name = 'Validation$1'"; }
visit() { sql "SELECT max(VisitID) FROM Visits"; }
status() { head -1 $J/h | cut -d' ' -f2; }
location() { sed -n 's/^Location: \(.*\)\r$/\1/p' $J/h; }
field() { sed -n "s/.*id=\"$1\"[^>]* value=\"\([^\"]*\)\".*/\1/p" $J/page; }
# GET the page with the query $1 in this visitor's cookie jar.
get() { curl -s -b $J/c -c $J/c -D $J/h -o $J/page "$URL$1"; }
# POST the last page's form back to the query $1 with first name $2, zip $3 and email $4.
lead() {
    curl -s -b $J/c -c $J/c -D $J/h -o $J/page "$URL$1" --data-urlencode "__VIEWSTATE=$(field __VIEWSTATE)" \
        --data-urlencode "__EVENTVALIDATION=$(field __EVENTVALIDATION)" -d btnSubmit=Continue --data-urlencode "Fname=$2" \
        -d LName=Lee -d Address1=1+Main+St -d Address2=Apt+2 -d City=Dover -d county=Kent --data-urlencode "Zip=$3" \
        --data-urlencode "Phone=(302) 555-0101" --data-urlencode "Email=$4"
}

get "?AffID=7"; id=$(visit)
[ "$(status)" = 200 ] && grep -q "rplp_f_v_ID=$id;" $J/h && grep -q "rplp_c_v_ID=$id;" $J/h && [ "$(field hVisitID)" = $id ] &&
    [ "$(sql "SELECT PageID, AffID FROM PageVisits JOIN Visits USING (VisitID) WHERE VisitID = $id")" = "196|7" ] &&
    [ "$(sed -n 's/.*<option value="[^"]*">\(.*\)<\/option>.*/\1/p' $J/page)" = "$(echo 'Select County'; sql 'SELECT Name FROM Counties ORDER BY Name')" ] &&
    get "" && ! grep -q rplp_f_v_ID $J/h && [ "$(sql "SELECT FirstVisitID FROM Visits WHERE VisitID = $(visit)")" = $id ]
result "1 first visit tracked with cookies and counties; returning visitor keeps the first visit"

get "?a=1&wvid=213&b=2"
[ "$(status)" = 302 ] && [[ "$(location)" == */Default.aspx\?a=1\&b=2 ]]
result "2 wvid containing 13 redirects without it"

sql "INSERT INTO PageVariations VALUES ('5', 'ContactPage', 'contact5.aspx')"
get "?wvid=5&x=y"
[ "$(status)" = 302 ] && [[ "$(location)" == */contact5.aspx\?fpid=196\&wvid=5\&x=y ]] && get "?wvid=6" && [ "$(status)" = 200 ] && grep -q 'id="county"' $J/page
result "3 ContactPage variation redirects; without one the form shows"

grep -q 'font-size: 1.5em' $J/page && get "?wvid=3" && ! grep -q 'font-size: 1.5em' $J/page
result "4 wvid=3 drops ltrDrop"

sql "INSERT INTO Pixels VALUES ('9', 'Contact', '<img src=\"px?v={VisitID}&amp;a={AffID}\">')"
get "?pid=9&AffID=42" && grep -qF "<img src=\"px?v=$(visit)&amp;a=42\">" $J/page && get "?pid=9&tm=pixel" && grep -q 'px?v=' $J/page &&
    get "?pid=9&tm=1" && ! grep -q 'px?v=' $J/page
result "5 pixel placed live and with tm=pixel, not with another tm"

get "?vid=old&src=ad"; id=$(visit); lead "?vid=old&src=ad" Ann 19901 ann@example.com
vid=$(location | sed -n 's/.*\/billing_info\.aspx?fpid=196&vid=\([^&]*\)&src=ad$/\1/p')
[ "$(status)" = 302 ] && [ -n "$vid" ] && [ "$(sql "SELECT Phone, Address2, Valid FROM ContactInfo WHERE VisitID = $id")" = "3025550101|Apt 2|1" ] &&
    [ "$(printf '%b' "${vid//%/\\x}" | base64 -d | openssl des-cbc -d -provider legacy -provider default \
        -K 544553544b455931 -iv 1234567890abcdef)" = $id ]
result "6 valid lead saved and sent on to billing with the encrypted vid"

get ""; id=$(visit); lead "" "" 123 ann@example.com
[ "$(status)" = 200 ] && grep -q '<span id="errormsg" class="error" style="visibility:visible;">' $J/page &&
    grep -qF "$(msg Fname)<br />$(msg Zip)<br /></span>" $J/page &&
    grep -q '<label id="Fname1" for="Fname" class="error">' $J/page && grep -q '<label id="Zip1" for="Zip" class="error">' $J/page &&
    grep -q '<label id="LName1" for="LName">' $J/page && [ "$(sql "SELECT Valid, Error <> '' FROM ContactInfo WHERE VisitID = $id")" = "0|1" ]
result "7 invalid lead shows the messages, marks the labels and is saved as invalid"

sql "INSERT INTO Purchases VALUES ('dup@example.com', '4111111111111111'); INSERT INTO PageVariations VALUES ('8', 'DataPage', 'billing8.aspx')"
get ""; lead "" Ann 19901 dup@example.com
[ "$(status)" = 200 ] && grep -qF "$(msg Duplicate)" $J/page &&
    get "?tm=1&wvid=8" && lead "?tm=1&wvid=8" Ann 19901 dup@example.com && [[ "$(location)" == */billing8.aspx\?fpid=196\&vid=*\&tm=1\&wvid=8 ]]
result "8 duplicate purchase refused; in test mode it goes on to the DataPage variation"

sql "DROP TABLE ContactInfo"
get ""; lead "" Ann 19901 new@example.com
[[ "$(location)" == */billing_info.aspx\?fpid=196\&vid=* ]] && grep -q 'btnSubmit_Click' $LOG && grep -q 'no such table: ContactInfo' $LOG
result "9 failed save is logged and the visitor still goes on"

echo "$pass passed, $fail failed"
[ $fail = 0 ]
