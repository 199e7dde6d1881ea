/*
 * Every fact opens its own Browser on the running site and drives the registration form through
 * postbacks: field changes, button clicks, drop-down targets and tab header events. It then checks
 * the rendered HTML. Tests that submit also read the stored rows straight from PostgreSQL through
 * Rows, the mail log named by MAIL_LOG, or pdftotext's output. Register is the shared path to a
 * stored account: fill the site and contact 1, click Copy Site, then click Submit. The database is
 * shared, so each test uses its own street number and last name to find its rows, and the test
 * that changes the account counter restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Npgsql;
using Xunit;

// The site's jobs, run against the started site (./site.sh test) on a fresh database.
public class SiteTests
{
    /// <summary>
    /// Rows reads and changes this database directly, outside the site.
    /// </summary>
    static string Db = "Host=127.0.0.1;Database=alarmreg;Username=alarmreg;Password=alarmreg";

    /// <summary>
    /// The empty path reaches Default.aspx, which fills the session and redirects, so later posts
    /// find the connection string already set.
    /// </summary>
    static async Task<Browser> OpenForm()
    {
        var mBrowser = new Browser();
        await mBrowser.Get("");
        return mBrowser;
    }

    /// <summary>
    /// The lower-case and spaced values let later checks see the stored forms: "copy" comes back as
    /// "COPY", "main st" as "MAIN ST", and "555 123 4567" is stored as "(555) 123-4567".
    /// </summary>
    static Dictionary<string, string> Site(string strNum, string lastName) => new Dictionary<string, string>
    {
        ["txtLastName"] = lastName, ["txtFirstName"] = "Ann", ["txtStrNum"] = strNum, ["txtStreet"] = "main st",
        ["txtCity"] = "Centerville", ["txtState"] = "tx", ["txtZip"] = "75001", ["txtPhone1"] = "555 123 4567",
        ["txtEmail"] = lastName.ToLower() + "@example.com", ["txtCustom1"] = "G-7", ["txtCustom2"] = "DL 42"
    };

    /// <summary>Fills the form with contact 1, copies the site to the responsible party and submits.</summary>
    static async Task<Browser> Register(string strNum, string lastName, Dictionary<string, string> more = null, Dictionary<string, string> atSubmit = null)
    {
        // Contact 1 needs a last name and a phone before Submit is enabled, so both are always
        // filled, and more can still override them.
        var mBrowser = await OpenForm();
        var mFields = Site(strNum, lastName);
        mFields["txtC1LastName"] = "Doe";
        mFields["txtC1Phone1"] = "5559876543";
        foreach (var mMore in more ?? new Dictionary<string, string>()) mFields[mMore.Key] = mMore.Value;
        // atSubmit changes fields only in the Submit post, after Copy Site has already checked the
        // address.
        await mBrowser.Post(mFields, "btnCopySite");
        await mBrowser.Post(atSubmit, "btnSubmit");
        return mBrowser;
    }

    /// <summary>
    /// Every value is turned into text, so NULL comes back as "". UPDATE statements also run
    /// through here, and their RETURNING 1 gives the reader rows to walk.
    /// </summary>
    static List<string[]> Rows(string sql)
    {
        var mRows = new List<string[]>();
        using var mConn = new NpgsqlConnection(Db);
        mConn.Open();
        using var mReader = new NpgsqlCommand(sql, mConn).ExecuteReader();
        while (mReader.Read())
        {
            var mRow = new string[mReader.FieldCount];
            for (int i = 0; i < mRow.Length; i++) mRow[i] = mReader[i].ToString();
            mRows.Add(mRow);
        }
        return mRows;
    }

    [Fact]
    public async Task StartLandsOnTheFormWithTheLocationTypes()
    {
        // Both the root and users/Default.aspx must land on the form, with Residential chosen and
        // Commercial offered.
        foreach (string mStart in new[] { "", "users/Default.aspx" })
        {
            var mBrowser = new Browser();
            await mBrowser.Get(mStart);

            Assert.EndsWith("/users/UpdateUser.aspx", mBrowser.Url.AbsolutePath);
            Assert.Contains("<option selected=\"selected\" value=\"Residential\">", mBrowser.Html);
            Assert.Contains("<option value=\"Commercial\">", mBrowser.Html);
        }
    }

    [Fact]
    public async Task FormOpensAsTheSettingsSay()
    {
        var mBrowser = await OpenForm();

        // The checks follow the settings in the fresh database: label colors, a custom caption and
        // length, shown and hidden company rows, company entries written as NAME - (CODE), and the
        // $50.00 fee.
        Assert.Contains("color: #FF0000", mBrowser.Tag("tdEmail1"));
        Assert.Contains("color: #FF0000", mBrowser.Tag("tdC1LastName"));
        Assert.DoesNotContain("color", mBrowser.Tag("tdC2LastName"));
        Assert.Equal("Gate Code", mBrowser.Text("lblCustom1"));
        Assert.Contains("maxlength=\"30\"", mBrowser.Tag("txtCustom2"));
        Assert.NotNull(mBrowser.Tag("trSoldBy"));
        Assert.Null(mBrowser.Tag("trInstalledBy"));
        Assert.Contains("<option selected=\"selected\" value=\"N/A None - (-1)\">", mBrowser.Html);
        Assert.Contains("ACME ALARMS - (AC100)", mBrowser.Html);
        Assert.Equal("$50.00", mBrowser.Text("lblFee"));
        Assert.Contains("will NOT be added", mBrowser.Text("pnlBadAddress"));
        Assert.NotNull(mBrowser.Tag("btnValidate"));
    }

    [Fact]
    public async Task LocationTypeChangeSetsTheFeeAndTheName()
    {
        var mBrowser = await OpenForm();
        // Naming the drop-down as the event target acts as its auto-postback, and no button is
        // sent.
        await mBrowser.Post(new Dictionary<string, string> { ["cbLocation"] = "Commercial" }, target: "cbLocation");

        Assert.Equal("$100.00", mBrowser.Text("lblFee"));
        Assert.Equal("Business Name", mBrowser.Text("lblLastName"));
        Assert.Null(mBrowser.Tag("txtFirstName"));
    }

    [Fact]
    public async Task ValidateAddressGivesEachOutcome()
    {
        // Stores 150 MAIN ST first, so the case for that address reports that it already exists.
        await Register("150", "Valid");
        var mBrowser = await OpenForm();
        var mCases = new Dictionary<string, string>
        {
            [""] = "You must enter a numeric street number",
            ["150|MAIN ST"] = "already exists",
            ["10|ZZZ RD"] = "not found within the jurisdictional boundaries",
            ["500|MAIN ST"] = "Please review the above list",
            ["12A|MAIN ST"] = "Please review the above list",
            ["20|MAPLE AVE"] = "Address validation successfully completed"
        };

        foreach (var mCase in mCases)
        {
            // Appending "|" makes the empty key split into two empty fields, while "150|MAIN ST"
            // splits into "150", "MAIN ST" and an unused "". All cases post one after another on
            // the same page.
            string[] mAddress = (mCase.Key + "|").Split('|');
            await mBrowser.Post(new Dictionary<string, string> { ["txtStrNum"] = mAddress[0], ["txtStreet"] = mAddress[1] }, "btnValidate");
            Assert.Contains(mCase.Value, mBrowser.Text("pnlBadAddress"));
        }
    }

    [Fact]
    public async Task SuggestedStreetGoesIntoTheStreet()
    {
        var mBrowser = await OpenForm();
        // The misspelled street gets a suggestion list. Choosing from it posts back, copies the
        // choice into txtStreet and removes the list.
        await mBrowser.Post(new Dictionary<string, string> { ["txtStrNum"] = "20", ["txtStreet"] = "MAPEL AV" }, "btnValidate");
        Assert.Contains("<option value=\"MAPLE AVE\">", mBrowser.Html);

        await mBrowser.Post(new Dictionary<string, string> { ["cbStreetList"] = "MAPLE AVE" }, target: "cbStreetList");

        Assert.Equal("MAPLE AVE", mBrowser.Fields()["txtStreet"]);
        Assert.Null(mBrowser.Tag("cbStreetList"));
    }

    [Fact]
    public async Task StreetAutocompleteAnswersTheMatchingStreets()
    {
        var mBrowser = await OpenForm();
        // Calls the page method the way the autocomplete script does. A count of 2 limits the
        // answer, which comes wrapped in a "d" property.
        string mAnswer = await mBrowser.PostJson("users/UpdateUser.aspx/GetCompletionList", "{\"prefixText\":\"MA\",\"count\":2,\"contextKey\":\"\"}");

        Assert.Equal("{\"d\":[\"MAIN ST\",\"MAPLE AVE\"]}", mAnswer);
    }

    [Fact]
    public async Task CopySiteFillsTheResponsiblePartyAndEnablesSubmit()
    {
        var mBrowser = await OpenForm();
        await mBrowser.Post(Site("160", "Copy"), "btnCopySite");
        Dictionary<string, string> mFields = mBrowser.Fields();

        // Copy Site upper-cases the last name and the street but copies the phone as typed.
        Assert.Equal("COPY", mFields["txtRPLastName"]);
        Assert.Equal("MAIN ST", mFields["txtRPStreet"]);
        Assert.Equal("copy@example.com", mFields["txtRPEmail"]);
        Assert.Equal("555 123 4567", mFields["txtRPPhone1"]);
        Assert.Contains("disabled", mBrowser.Tag("btnSubmit"));   // contact 1 is required

        // A phone of "1" is enough, so only the presence of a name and a phone for contact 1
        // enables Submit.
        await mBrowser.Post(new Dictionary<string, string> { ["txtC1LastName"] = "Doe", ["txtC1Phone1"] = "1" }, "btnCopySite");
        Assert.DoesNotContain("disabled", mBrowser.Tag("btnSubmit"));
    }

    [Fact]
    public async Task TabsMoveWithNextPreviousAndTheHeaders()
    {
        var mBrowser = await OpenForm();

        // Next leaves the site only when its address validates
        await mBrowser.Post(button: "btnNext");
        Assert.Contains("display:block", mBrowser.Tag("tabSite"));

        // The lower-case "maple ave" still validates, so Next moves to the responsible party tab
        // and Previous becomes usable.
        await mBrowser.Post(new Dictionary<string, string> { ["txtStrNum"] = "30", ["txtStreet"] = "maple ave" }, "btnNext");
        Assert.Contains("display:block", mBrowser.Tag("tabRP"));
        Assert.DoesNotContain("disabled", mBrowser.Tag("btnPrevious"));

        // Posting to the tab container with argument 3 acts as a header click. Index 3 is the
        // companies tab, the last one, so Next is disabled there.
        await mBrowser.Post(target: "TabContainer1", argument: "3");
        Assert.Contains("display:block", mBrowser.Tag("tabCompanies"));
        Assert.Contains("disabled", mBrowser.Tag("btnNext"));

        // Previous steps back one tab to contacts and enables Next again.
        await mBrowser.Post(button: "btnPrevious");
        Assert.Contains("display:block", mBrowser.Tag("tabContacts"));
        Assert.DoesNotContain("disabled", mBrowser.Tag("btnNext"));
    }

    [Fact]
    public async Task ChosenAlarmCompanyKeepsItsNumber()
    {
        var mBrowser = await OpenForm();
        // Choosing a company entry puts the code in parentheses, AC200, into the matching text
        // box.
        await mBrowser.Post(new Dictionary<string, string> { ["cbSoldBy"] = "CITY SECURITY - (AC200)" }, target: "cbSoldBy");

        Assert.Equal("AC200", mBrowser.Fields()["txtSoldBy"]);
    }

    [Fact]
    public async Task SubmitStoresTheAccountAndMailsThePassword()
    {
        // Contact 2 adds a second Contact row, and the monitoring company's code is expected in
        // MonitoredBy.
        var mBrowser = await Register("170", "Submit", new Dictionary<string, string>
            { ["txtC2LastName"] = "Roe", ["txtC2Phone1"] = "555-111-2222", ["cbMonitoredBy"] = "SAFE HOME MONITORING - (AC300)" });
        Assert.EndsWith("/RegForm/RegFormPreview.aspx", mBrowser.Url.AbsolutePath);

        string[] mAccount = Rows("SELECT AlarmNo, Password, Agency, CurrentStatus, Phone1, CUSTOM1, MonitoredBy FROM ALARM_LICENSES WHERE LastName = 'SUBMIT'")[0];
        // [2..] skips AlarmNo and Password, which differ from run to run. The phone shows
        // fixPhone's format and Custom 1 is stored as typed.
        Assert.Equal(new[] { "CENTERVILLE", "Web-Pending", "(555) 123-4567", "G-7", "AC300" }, mAccount[2..]);

        string mNo = mAccount[0];
        // Custom 2 is stored on the responsible party row as ID1, together with its caption.
        Assert.Equal(new[] { "DL 42", "Driver License" }, Rows("SELECT ID1, ID1Caption FROM ALARM_RELATED_NAMES WHERE PersonType = 'Responsible Party' AND AlarmNo = '" + mNo + "'")[0]);
        Assert.Equal(2, Rows("SELECT 1 FROM ALARM_RELATED_NAMES WHERE PersonType = 'Contact' AND AlarmNo = '" + mNo + "'").Count);

        string[] mAction = Rows("SELECT Amount, ItemizedStatement FROM ALARM_ACTIONS WHERE AlarmNo = '" + mNo + "'")[0];
        // The stored amount is the Residential fee that the form shows as $50.00.
        Assert.Equal("50", mAction[0]);
        Assert.Contains("to:submit@example.com", mAction[1]);

        // The registration note is found by its letter type and a reminder set for the next day.
        Assert.Contains("Account: " + mNo, Rows("SELECT Notes FROM ALARM_NOTES WHERE LetterType = 'Online Registrations' AND reminderDate = CURRENT_DATE + 1")[0][0]);

        string mMail = File.ReadAllText(Environment.GetEnvironmentVariable("MAIL_LOG"));
        // The log is shared, so the text is cut at this recipient's To: line. The password
        // expected in the mail is the one stored for the account.
        string mMessage = mMail.Substring(mMail.IndexOf("To: submit@example.com"));
        Assert.Contains("Welcome to the Centerville Alarm Program.", mMessage);
        Assert.Contains("Your Permit/Account Number is: " + mNo, mMessage);
        Assert.Contains("Your current password is: " + mAccount[1], mMessage);
    }

    [Fact]
    public async Task SecondRegistrationAppendsToTheSameNote()
    {
        // Two registrations must get different account numbers and share a single Online
        // Registrations note that lists both.
        await Register("180", "First");
        await Register("181", "Second");

        var mNotes = Rows("SELECT Notes FROM ALARM_NOTES WHERE LetterType = 'Online Registrations'");
        Assert.Single(mNotes);

        var mNumbers = Rows("SELECT AlarmNo FROM ALARM_LICENSES WHERE LastName IN ('FIRST', 'SECOND')");
        Assert.NotEqual(mNumbers[0][0], mNumbers[1][0]);
        Assert.Contains("Account: " + mNumbers[0][0], mNotes[0][0]);
        Assert.Contains("Account: " + mNumbers[1][0], mNotes[0][0]);
    }

    [Fact]
    public async Task SubmitRejectsWhatItCanNotStore()
    {
        // the address validated when the site was copied, and was changed before Submit
        var mBrowser = await Register("195", "Rejected", atSubmit: new Dictionary<string, string> { ["txtStrNum"] = "900" });

        // A rejected Submit stays on the form and stores nothing.
        Assert.EndsWith("/users/UpdateUser.aspx", mBrowser.Url.AbsolutePath);
        Assert.Contains("Only valid addresses can be accepted", mBrowser.Text("pnlBadAddress"));
        Assert.Empty(Rows("SELECT 1 FROM ALARM_LICENSES WHERE LastName = 'REJECTED'"));

        // no account number can be had
        string mLast = Rows("SELECT LastARNum FROM LU2_DEFAULT")[0][0];
        // NULL + 1 stays NULL, so getNextARACNum returns "" and Submit gets no number.
        Rows("UPDATE LU2_DEFAULT SET LastARNum = NULL RETURNING 1");
        try
        {
            mBrowser = await Register("196", "Unnumbered");
        }
        finally
        {
            // The old counter is put back even when Register throws, so later registrations still
            // get numbers.
            Rows("UPDATE LU2_DEFAULT SET LastARNum = " + mLast + " RETURNING 1");
        }

        Assert.EndsWith("/users/UpdateUser.aspx", mBrowser.Url.AbsolutePath);
        Assert.Contains("No new account number could be obtained", mBrowser.Html);
    }

    [Fact]
    public async Task PreviewShowsTheRegistrationFormAsPdf()
    {
        var mBrowser = await Register("190", "Preview");
        string mNo = Rows("SELECT AlarmNo FROM ALARM_LICENSES WHERE LastName = 'PREVIEW'")[0][0];

        // The preview page shows the generated PDF in an iframe whose source is ../PDFs/RegForm_
        // followed by the account number.
        Assert.Contains("<iframe src=\"../PDFs/RegForm_" + mNo + ".pdf\"", mBrowser.Html);
        Assert.Contains("Please print, sign and mail", mBrowser.Text("lblNote"));

        // The relative path climbs from the test output folder to src/PDFs, and "-" makes
        // pdftotext write the text to standard output.
        var mPdfToText = Process.Start(new ProcessStartInfo("pdftotext", Path.Combine(AppContext.BaseDirectory, "../../../../src/PDFs/RegForm_" + mNo + ".pdf") + " -")
            { RedirectStandardOutput = true });
        string mText = mPdfToText.StandardOutput.ReadToEnd();
        Assert.Contains(mNo, mText);
        Assert.Contains("PREVIEW", mText);
        Assert.Contains("190", mText);
        Assert.Contains("MAIN ST", mText);

        // A new client has no session cookie, and with redirects turned off the Location header
        // shows where the preview sends a visitor who has no account.
        var mNoAccount = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false });
        var mAnswer = await mNoAccount.GetAsync(Browser.Site + "RegForm/RegFormPreview.aspx");
        Assert.Equal("/users/Default.aspx", mAnswer.Headers.Location.OriginalString);
    }
}
