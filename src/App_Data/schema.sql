-- The online registration database (PostgreSQL) with the lookup rows that a new site needs.
-- Load stubs/sqlserver.sql first.
CREATE TABLE ALARM_LICENSES (
    AutoCount1 serial PRIMARY KEY,
    Agency citext, AlarmNo citext UNIQUE, LastName citext, FirstName citext,
    StrNum citext, FullStreet citext, Suite citext, City citext, State citext, Zip citext,
    Phone1 citext, Phone2 citext, CurrentStatus citext, LocationType citext,
    MonitoredBy citext, SoldBy citext, ServicedBy citext, InstalledBy citext,
    Email citext, Comments citext, Password citext,
    CUSTOM1 citext, CUSTOM2 citext, CUSTOM3 citext, CUSTOM4 citext, CUSTOM5 citext, CUSTOM6 citext
);

CREATE TABLE ALARM_RELATED_NAMES (
    AutoCount1 serial PRIMARY KEY,
    Agency citext, AlarmNo citext, PersonType citext, LicType citext, LastName citext, FirstName citext,
    StrNum citext, FullStreet citext, Suite citext, City citext, State citext, Zip citext,
    Phone1 citext, Phone2 citext, Phone3 citext, Phone4 citext, Email citext,
    ID1 citext, ID1Caption citext, ID2 citext, ID2Caption citext
);

CREATE TABLE ALARM_ACTIONS (
    AutoCount1 serial PRIMARY KEY,
    Agency citext, AlarmNo citext, LicType citext, StatusCode citext, Amount numeric,
    Description citext, ItemizedStatement citext
);

CREATE TABLE ALARM_NOTES (
    AutoCount1 serial PRIMARY KEY,
    Agency citext, AlarmNo citext, reminderDate date, LetterType citext, Notes text
);

CREATE TABLE ALARM_COMPANIES (CompanyName citext, AlarmNo citext);

CREATE TABLE LU2_LICENSE_FEE (LicenseType citext PRIMARY KEY, Fee numeric, NeedFirstName int);

CREATE TABLE LU2_DEFAULT (Agency citext PRIMARY KEY, DefaultLocationType citext, LastARNum int);

CREATE TABLE LU2_xGEOCODE (
    AutoCount1 serial PRIMARY KEY,
    sFrom int, sThru int, FullStreet citext, Jurisdiction citext
);

CREATE TABLE LU2_ALARM_LETTERS (LetterType citext PRIMARY KEY, Body text);

INSERT INTO LU2_LICENSE_FEE VALUES ('Residential', 50, 1), ('Commercial', 100, 0), ('Apartment', 25, 1);

INSERT INTO LU2_DEFAULT VALUES ('<Default>', 'Residential', 10000);

INSERT INTO ALARM_COMPANIES VALUES ('ACME ALARMS', 'AC100'), ('CITY SECURITY', 'AC200'), ('SAFE HOME MONITORING', 'AC300');

INSERT INTO LU2_xGEOCODE (sFrom, sThru, FullStreet, Jurisdiction) VALUES
    (1, 199, 'MAIN ST', 'CENTERVILLE'), (200, 399, 'MAIN ST', 'CENTERVILLE'),
    (1, 99, 'MAPLE AVE', 'NORTH CENTERVILLE'), (100, 299, 'MARKET ST', 'CENTERVILLE');

INSERT INTO LU2_ALARM_LETTERS VALUES ('Online Registration',
    '{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0\fs20 Welcome to the Centerville Alarm Program.\par Please keep this message for your records.\par}');
