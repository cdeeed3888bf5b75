-- The contact page's database; `make` creates src/App_Data/Leads.db from it.
CREATE TABLE Visits (VisitID INTEGER PRIMARY KEY, VersionID TEXT, SessionID TEXT, Referer TEXT, RemoteHost TEXT, UserAgent TEXT,
    FirstVisitID TEXT, QueryString TEXT, AffID TEXT, Created TEXT DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE PageVisits (VisitID INTEGER, PageID INTEGER, QueryString TEXT, Created TEXT DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE Counties (Name TEXT);
CREATE TABLE PageVariations (WVID TEXT, PageType TEXT, PageName TEXT);
CREATE TABLE Pixels (PixelID TEXT, Page TEXT, Code TEXT);
CREATE TABLE ErrorMessages (Name TEXT PRIMARY KEY, Message TEXT);
CREATE TABLE Purchases (Email TEXT, CardNumber TEXT);
CREATE TABLE ContactInfo (VisitID INTEGER, PageID INTEGER, Fname TEXT, Lname TEXT, Address1 TEXT, Address2 TEXT, City TEXT, County TEXT,
    Zip TEXT, Email TEXT, Phone TEXT, Valid INTEGER, Error TEXT, Created TEXT DEFAULT CURRENT_TIMESTAMP);

INSERT INTO Counties VALUES ('Kent'), ('New Castle'), ('Sussex');
INSERT INTO ErrorMessages VALUES
    ('ValidationFname', 'Please enter your first name.'),
    ('ValidationLName', 'Please enter your last name.'),
    ('ValidationAddress1', 'Please enter your address.'),
    ('ValidationCity', 'Please enter your city.'),
    ('ValidationCounty', 'Please select your county.'),
    ('ValidationZip', 'Please enter a 5-digit zip code.'),
    ('ValidationPhone', 'Please enter a 10-digit phone number.'),
    ('ValidationEmail', 'Please enter a valid email address.'),
    ('ValidationDuplicate', 'An order has already been placed with this email address.');
