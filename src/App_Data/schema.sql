-- The online registration database (PostgreSQL) with the lookup rows that a new site needs.
-- Load stubs/textplus.sql first.
CREATE TABLE ALARM_LICENSES (
    AutoCount1 serial PRIMARY KEY,
    Agency varchar, AlarmNo varchar UNIQUE, LastName varchar, FirstName varchar,
    StrNum varchar, FullStreet varchar, Suite varchar, City varchar, State varchar, Zip varchar,
    Phone1 varchar, Phone2 varchar, CurrentStatus varchar, LocationType varchar,
    MonitoredBy varchar, SoldBy varchar, ServicedBy varchar, InstalledBy varchar,
    Email varchar, Comments varchar, Password varchar,
    CUSTOM1 varchar, CUSTOM2 varchar, CUSTOM3 varchar, CUSTOM4 varchar, CUSTOM5 varchar, CUSTOM6 varchar
);

CREATE TABLE ALARM_RELATED_NAMES (
    AutoCount1 serial PRIMARY KEY,
    Agency varchar, AlarmNo varchar, PersonType varchar, LicType varchar, LastName varchar, FirstName varchar,
    StrNum varchar, FullStreet varchar, Suite varchar, City varchar, State varchar, Zip varchar,
    Phone1 varchar, Phone2 varchar, Phone3 varchar, Phone4 varchar, Email varchar,
    ID1 varchar, ID1Caption varchar, ID2 varchar, ID2Caption varchar
);

CREATE TABLE ALARM_ACTIONS (
    AutoCount1 serial PRIMARY KEY,
    Agency varchar, AlarmNo varchar, LicType varchar, StatusCode varchar, Amount numeric,
    Description varchar, ItemizedStatement varchar
);

CREATE TABLE ALARM_NOTES (
    AutoCount1 serial PRIMARY KEY,
    Agency varchar, AlarmNo varchar, reminderDate date, LetterType varchar, Notes text
);

CREATE TABLE ALARM_COMPANIES (CompanyName varchar, AlarmNo varchar);

CREATE TABLE LU2_LICENSE_FEE (LicenseType varchar PRIMARY KEY, Fee numeric, NeedFirstName int);

CREATE TABLE LU2_DEFAULT (Agency varchar PRIMARY KEY, DefaultLocationType varchar, LastARNum int);

CREATE TABLE LU2_xGEOCODE (
    AutoCount1 serial PRIMARY KEY,
    sFrom int, sThru int, FullStreet varchar, Jurisdiction varchar
);

CREATE TABLE LU2_ALARM_LETTERS (LetterType varchar PRIMARY KEY, Body text);

INSERT INTO LU2_LICENSE_FEE VALUES ('Residential', 50, 1), ('Commercial', 100, 0), ('Apartment', 25, 1);

INSERT INTO LU2_DEFAULT VALUES ('<Default>', 'Residential', 10000);

INSERT INTO ALARM_COMPANIES VALUES ('ACME ALARMS', 'AC100'), ('CITY SECURITY', 'AC200'), ('SAFE HOME MONITORING', 'AC300');

INSERT INTO LU2_xGEOCODE (sFrom, sThru, FullStreet, Jurisdiction) VALUES
    (1, 199, 'MAIN ST', 'CENTERVILLE'), (200, 399, 'MAIN ST', 'CENTERVILLE'),
    (1, 99, 'MAPLE AVE', 'NORTH CENTERVILLE'), (100, 299, 'MARKET ST', 'CENTERVILLE');

INSERT INTO LU2_ALARM_LETTERS VALUES ('Online Registration',
    '{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0\fs20 Welcome to the Centerville Alarm Program.\par Please keep this message for your records.\par}');
