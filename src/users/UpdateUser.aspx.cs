/*
 * Runs the online registration form for a new AR alarm account, driven by appSettings switches and
 * a tabbed wizard. Page_Load rebuilds the data access object on every request and sets the
 * required-field validators. On the first request only, it fills the company and location lists
 * and picks the default location. Previous, Next and tab changes call EnableSubmit, which trims
 * the inputs, runs validateAddress and checks the required fields to decide whether Submit is
 * enabled. validateAddress rejects addresses already on file and can check the geocode table,
 * offer street suggestions and set mNewAgency. btnSubmit_Click validates again in the same
 * request, then writes the account, party, custom field, contact, action and note records, emails
 * the password and redirects to the preview page.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.Net.Mail;
using System.Windows.Forms;
using System.Web.Script.Services;
using System.Web.Services;
using System.Web.SessionState;

public partial class users_UpdateUser : System.Web.UI.Page
{
    /// <summary>
    /// Agency stored with every record written by btnSubmit_Click. It is reset to "&lt;Default&gt;"
    /// at the start of each submit, and validateAddress may then replace it with the geocode
    /// jurisdiction. Because the page object is rebuilt on each request, the value only survives
    /// within one postback, so validation must run before the records are added in that same
    /// request.
    /// </summary>
    protected string mNewAgency = "";
    /// <summary>
    /// Outcome of validateAddress. btnSubmit_Click and EnableSubmit both switch on it.
    /// IncompleteAddr is also returned when validateAddress catches an exception, so it covers both
    /// empty input and errors.
    /// </summary>
    protected enum tValidate {
        OKToAdd = 0,
        NotFoundInGeoCode = 1,
        FoundInCW = 2,
        IncompleteAddr = 3
    }

    /// <summary>
    /// Local instance of myDataAccess class instantiated in Page_Load - used throughout the page
    /// </summary>
    private myDataAccess data;

    /// <summary>
    /// The required-field block below runs on every request, postbacks included. The list filling
    /// and form defaults run only when the page is not a postback.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Without a connection string in session the visitor is sent back to Default.aspx.
        // Response.Redirect with one argument ends the response, so the code below never runs
        // without a connection.
        if ((Session["connectionString"] == null) || Session["connectionString"].ToString().Equals("")) 
            Response.Redirect("../Default.aspx");

        // Each of these four keys must be present. A missing key gives a null that ToString turns
        // into an exception, and nothing here catches it.
        string mEmailNR = ConfigurationManager.AppSettings["ForceEmailOnRegistration"].ToString();
        string mMainPhNR = ConfigurationManager.AppSettings["ForceMainPhone"].ToString();
        string mC1NR = ConfigurationManager.AppSettings["ForceContact1"].ToString();
        string mC2NR = ConfigurationManager.AppSettings["ForceContact2"].ToString();

        // ================================= Required fields ============================

        if (!mEmailNR.ToUpper().Equals("TRUE"))
        {
            // Any value other than TRUE, compared after ToUpper, switches these validators off and
            // clears the red style. For example, "true" makes email required, while "yes" or "1"
            // leave it optional.
            EmailV1.Enabled = false;
            RPeMailV1.Enabled = false;

            tdEmail1.Attributes["style"] = "";
            tdEmail2.Attributes["style"] = "";
        } else {
            EmailV1.Enabled = true;
            RPeMailV1.Enabled = true;

            // A red cell colour is how the form marks a field as required. The same colour is used
            // for each of the other forced fields below.
            tdEmail1.Attributes["style"] = "color: #FF0000";
            tdEmail2.Attributes["style"] = "color: #FF0000";
        }

        // The main phone has a single validator, and only the label cell is coloured.
        if (!mMainPhNR.ToUpper().Equals("TRUE"))
        {
            PhoneV1.Enabled = false;
            tdMainPhone.Attributes["style"] = "";

        } else {
            PhoneV1.Enabled = true;
            tdMainPhone.Attributes["style"] = "color: #FF0000";
        }

        if (!mC1NR.ToUpper().Equals("TRUE"))
        {
            // Contact 1 name and phone are always required or optional together, under one
            // setting.
            Contact1NameV1.Enabled = false;
            Contact1PhoneV1.Enabled = false;

            tdC1LastName.Attributes["style"] = "";
            tdC1Phone1.Attributes["style"] = "";
        } else {
            Contact1NameV1.Enabled = true;
            Contact1PhoneV1.Enabled = true;

            tdC1LastName.Attributes["style"] = "color: #FF0000";
            tdC1Phone1.Attributes["style"] = "color: #FF0000";
        }

        if (!mC2NR.ToUpper().Equals("TRUE"))
        {
            // Contact 2 follows the same rule as contact 1, under its own setting.
            Contact2NameV1.Enabled = false;
            Contact2PhoneV1.Enabled = false;

            tdC2LastName.Attributes["style"] = "";
            tdC2Phone1.Attributes["style"] = "";
        } else {
            Contact2NameV1.Enabled = true;
            Contact2PhoneV1.Enabled = true;

            tdC2LastName.Attributes["style"] = "color: #FF0000";
            tdC2Phone1.Attributes["style"] = "color: #FF0000";
        }

        // ---------------------------- Custom Fields Requirements -------------------------
        string mCF1Label = "";
        // Defaults used when the settings are missing or bad. An empty field name or label keeps a
        // custom field hidden, and a length that does not parse stays at 50 characters.
        string mCF1Field = "";
        int mCF1Length = 50;
        bool mCF1Required = false;

        string mCF2Label = "";
        string mCF2Field = "";
        int mCF2Length = 50;
        bool mCF2Required = false;

        // The outer catch stops at the first missing key. For example, if Custom1MaxLength is
        // absent, ToString throws after Custom1Label and Custom1Field are already read. Field 1
        // can then still appear with length 50, but none of the Custom2 settings are read, so
        // field 2 stays hidden.
        try
        {
            mCF1Label = ConfigurationManager.AppSettings["Custom1Label"].ToString();
            mCF1Field = ConfigurationManager.AppSettings["Custom1Field"].ToString();
            // Only "True" in any letter case marks the field as required; any other text leaves it
            // optional.
            mCF1Required = ConfigurationManager.AppSettings["Custom1IsRequired"].ToString().Equals("True", StringComparison.InvariantCultureIgnoreCase);

            string mTmp = ConfigurationManager.AppSettings["Custom1MaxLength"].ToString();

            try
            {
                // Convert.ToInt32 throws for text such as "" or "abc", leaving 50. A value of "0"
                // is accepted, and a TextBox treats a MaxLength of 0 as no limit.
                mCF1Length = System.Convert.ToInt32(mTmp);
            } catch {
                // Do nothing - use default
            }

            mCF2Label = ConfigurationManager.AppSettings["Custom2Label"].ToString();
            mCF2Field = ConfigurationManager.AppSettings["Custom2Field"].ToString();
            mCF2Required = ConfigurationManager.AppSettings["Custom2IsRequired"].ToString().Equals("True", StringComparison.InvariantCultureIgnoreCase);

            mTmp = ConfigurationManager.AppSettings["Custom2MaxLength"].ToString();

            try
            {
                mCF2Length = System.Convert.ToInt32(mTmp);
            }
            catch
            {
                // Do nothing - use default
            }
        }
        catch
        {
            // Do nothing - but the custom fields will remain hidden
        }


        // Created before any postback event handler runs, because cbLocation_SelectedIndexChanged,
        // FixFirstName, getACInList, btnSubmit_Click and loadCustomFields all use this field.
        data = new myDataAccess(Session["connectionString"].ToString());

        if (!Page.IsPostBack)
        {
            // The label ToolTip doubles as storage for the database column name. btnSubmit_Click
            // reads it back as the column passed to loadCustomFields. Leaving it empty for a
            // hidden field makes loadCustomFields return without updating anything.
            lblCustom1.ToolTip = "";
            lblCustom2.ToolTip = "";

            // A custom field is shown only when both its column name and its caption are set.
            if (mCF1Field.Equals("") || mCF1Label.Equals(""))
            {
                lblCustom1.Visible = false;
                txtCustom1.Visible = false;
            } else {
                lblCustom1.Text = mCF1Label;
                txtCustom1.Visible = true;
                lblCustom1.Visible = true;
                txtCustom1.MaxLength = mCF1Length;
                // Keeps the column name, such as CUSTOM2 or ID1, on the label so it is available
                // again when the form is submitted.
                lblCustom1.ToolTip = mCF1Field;
            }

            if (mCF2Field.Equals("") || mCF2Label.Equals(""))
            {
                lblCustom2.Visible = false;
                txtCustom2.Visible = false;
            } else {
                lblCustom2.Text = mCF2Label;
                txtCustom2.Visible = true;
                lblCustom2.Visible = true;
                txtCustom2.MaxLength = mCF2Length;
                lblCustom2.ToolTip = mCF2Field;
            }

            // The validator is enabled only when the field is visible and required. Its message is
            // the caption plus " required", so a caption of "Gate Code" gives "Gate Code
            // required".
            if (txtCustom1.Visible && mCF1Required != false) {
                txtCustomFieldValidator1.Enabled = true;
                lblCustom1.ForeColor = System.Drawing.Color.Red;
                txtCustomFieldValidator1.ErrorMessage = lblCustom1.Text + " required";
            } else {
                txtCustomFieldValidator1.Enabled = false;
            }

            if (txtCustom2.Visible && mCF2Required != false) {
                txtCustomFieldValidator2.Enabled = true;
                lblCustom2.ForeColor = System.Drawing.Color.Red;
                txtCustomFieldValidator2.ErrorMessage = lblCustom2.Text + " required";
            } else {
                txtCustomFieldValidator2.Enabled = false;
            }
            // -----------------------------------------------------------------------------

            try
            {
                // Each Show*AC setting shows or hides one company row. A missing key throws and
                // the empty catch skips the remaining checks, so those rows keep whatever
                // visibility the markup gave them.
                if (!ConfigurationManager.AppSettings["ShowMonitoredByAC"].ToString().ToUpper().Equals("TRUE"))
                {
                    trMonitoredBy.Visible = false;
                } else {
                    trMonitoredBy.Visible = true;
                }

                if (!ConfigurationManager.AppSettings["ShowSoldByAC"].ToString().ToUpper().Equals("TRUE"))
                {
                    trSoldBy.Visible = false;
                } else {
                    trSoldBy.Visible = true;
                }

                if (!ConfigurationManager.AppSettings["ShowServicedByAC"].ToString().ToUpper().Equals("TRUE"))
                {
                    trServicedBy.Visible = false;
                } else {
                    trServicedBy.Visible = true;
                }

                if (!ConfigurationManager.AppSettings["ShowInstalledByAC"].ToString().ToUpper().Equals("TRUE"))
                {
                    trInstalledBy.Visible = false;
                } else {
                    trInstalledBy.Visible = true;
                }
            } catch {
            }

            try
            {
                // Each item reads "Company Name - (AlarmNo)", for example "NAME - (123)".
                // getCBValue later recovers the number from the text after the last " - (".
                OleDbDataReader mReader = data.myDataReader("SELECT CompanyName + ' - (' + AlarmNo + ')' As tName FROM ALARM_COMPANIES ORDER By CompanyName");

                // The first item in each list stands for no company. getCBValue turns it into
                // "-1", so index 0 means none.
                cbMonitoredBy.Items.Add("N/A None - (-1)");
                cbSoldBy.Items.Add("N/A None - (-1)");
                cbServicedBy.Items.Add("N/A None - (-1)");
                cbInstalledBy.Items.Add("N/A None - (-1)");

                while (mReader.Read())
                {
                    cbMonitoredBy.Items.Add(mReader["tName"].ToString());
                    cbSoldBy.Items.Add(mReader["tName"].ToString());
                    cbServicedBy.Items.Add(mReader["tName"].ToString());
                    cbInstalledBy.Items.Add(mReader["tName"].ToString());
                }

                // The reader is closed before data.myDataReader is called again for the location
                // types.
                mReader.Close();

                // Setting SelectedIndex in code raises no SelectedIndexChanged event. The txt*By
                // boxes are filled only when the user changes a list.
                cbMonitoredBy.SelectedIndex = 0;
                cbSoldBy.SelectedIndex = 0;
                cbServicedBy.SelectedIndex = 0;
                cbInstalledBy.SelectedIndex = 0;

                bool mLocFound = false;

                // A comma-separated session list replaces the database location types. For
                // example, "Residential, Commercial,," gives two items: Split drops the empty
                // entries and Trim removes the spaces. An entry made only of spaces is also
                // skipped.
                if (Session["LocationTypesToDisplay"] != null) {
                    if (!Session["LocationTypesToDisplay"].ToString().Equals(""))
                    {
                        string mTmp = Session["LocationTypesToDisplay"].ToString();

                        string[] mTmpList = mTmp.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                        foreach (string mVal in mTmpList)
                        {
                            string mLocName = mVal.Trim();

                            if (!mLocName.Equals("")) cbLocation.Items.Add(mLocName);
                        }

                        // Set once the session value is non-empty, even if every entry turned out
                        // blank, so the database query below is then skipped.
                        mLocFound = true;
                    }

                }

                if (mLocFound.Equals(false))
                {
                    // Reached only when the session provided no list. The location types come from
                    // LU2_LICENSE_FEE, filtered to rows whose NeedFirstName value is below 2.
                    mReader = data.myDataReader("SELECT LicenseType FROM LU2_LICENSE_FEE WHERE NeedFirstName < 2 ORDER By LicenseType");

                    while (mReader.Read())
                    {
                        cbLocation.Items.Add(mReader["LicenseType"].ToString());
                    }

                    mReader.Close();
                }

                cbLocation.SelectedIndex = 0;
            
                // The default location type comes from the '<Default>' agency row. An empty result
                // falls back to "Residential".
                string mDefLocType = data.getOneField("SELECT DefaultLocationType FROM LU2_DEFAULT WHERE Agency = '<Default>'", false);

                if (mDefLocType.Equals(""))
                {
                    mDefLocType = "Residential";
                }


                // The match is exact and case-sensitive on the item text. If nothing matches, the
                // first item set just above stays selected.
                for (int i = 0; i < cbLocation.Items.Count; i++)
                {
                    if (cbLocation.Items[i].Text.Equals(mDefLocType))
                    {
                        cbLocation.SelectedIndex = i;
                        break;
                    }
                }


                // Every phone box on all tabs starts blank.
                txtPhone1.Text = "";
                txtPhone2.Text = "";
                txtRPPhone1.Text = "";
                txtRPPhone2.Text = "";
                txtRPPhone3.Text = "";
                txtRPPhone4.Text = "";
                txtC1Phone1.Text = "";
                txtC1Phone2.Text = "";
                txtC1Phone3.Text = "";
                txtC1Phone4.Text = "";
                txtC2Phone1.Text = "";
                txtC2Phone2.Text = "";
                txtC2Phone3.Text = "";
                txtC2Phone4.Text = "";

                // RejectInvalidAddresses must exist here, because no try protects this read. When
                // it is TRUE, a notice is shown up front, and the hint about the Validate button
                // is added only when that button is visible.
                if (ConfigurationManager.AppSettings["RejectInvalidAddresses"].ToString().ToUpper().Equals("TRUE"))
                {
                    pnlBadAddress.ForeColor = System.Drawing.Color.DarkRed;
                    string mMsg = "NOTE: New Accounts with addresses that do not validate will NOT be added to the system.";

                    if (!ConfigurationManager.AppSettings["HideValidateButton"].ToString().ToUpper().Equals("TRUE"))
                    {
                        mMsg += " Be sure to press the 'Validate Address' button before submitting.";
                    }

                    pnlBadAddress.Controls.Add(new LiteralControl(mMsg));
                }


                try
                {
                    // A missing HideValidateButton key lands in the catch, which shows the button.
                    if (ConfigurationManager.AppSettings["HideValidateButton"].ToString().ToUpper().Equals("TRUE"))
                    {
                        btnValidate.Visible = false;
                    } else {
                        btnValidate.Visible = true;
                    }
                } catch {
                    btnValidate.Visible = true;
                }

                TabContainer1.TabIndex = 0;

                // Submit starts disabled. Only EnableSubmit, called from copy, tab navigation or a
                // tab change, can turn it on.
                btnSubmit.Enabled = false;

                btnNext.Enabled = true;
                btnPrevious.Enabled = false;


                cbLocation.Focus();

                // Called directly because selecting the default location in code raises no event.
                // This fills the fee label and the name layout for the initial selection.
                cbLocation_SelectedIndexChanged(sender, e);
            }
            catch (Exception mE)
            {
                // Any failure while preparing the form writes the message and ends the response,
                // so a half-built form is never rendered.
                Response.Write("An error occurred preparing the Online Registration form" + "\r\n" + mE.Message);
                Response.End();
            }
        }
    }

    /// <summary>
    /// Builds the list text for one company number, in the same "Name - (No)" format the lists use.
    /// When no company name is found, it returns the "N/A None - (-1)" entry.
    /// </summary>
    protected string getACInList(string mNo)
    {
        string mResult = "N/A None - (-1)";

        // An empty result from getOneField is treated as no matching company.
        string mName = data.getOneField("SELECT CompanyName FROM ALARM_COMPANIES WHERE AlarmNo = '" + mNo + "'", false);

        if (!mName.Equals("")) mResult = mName + " - (" + mNo + ")";

        return mResult;
    }
    
    /// <summary>
    /// Shows the fee for the selected location type and adjusts the name fields. An empty selection
    /// leaves both the fee and the name layout unchanged.
    /// </summary>
    protected void cbLocation_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (!cbLocation.Text.Equals(""))
        {
            string mLicense = cbLocation.Text;

            // The fee is formatted as currency with the current culture, for example 25 becomes
            // "$25.00". btnSubmit_Click strips the "$" from this label and parses it back, so this
            // format determines the stored fee. A fee that does not convert throws, and that
            // exception is not caught here.
            lblFee.Text = System.Convert.ToDouble(data.getOneField("SELECT Fee FROM LU2_LICENSE_FEE WHERE LicenseType = '" + mLicense + "'", true)).ToString("C");

            FixFirstName(mLicense);
        }
    }

    /// <summary>
    /// Chooses between a person layout and a business layout based on NeedFirstName for the
    /// location type.
    /// </summary>
    protected void FixFirstName(string mLocType)
    {
        string mNeedFirst = data.getOneField("SELECT NeedFirstName FROM LU2_LICENSE_FEE WHERE LicenseType = '" + mLocType + "'", true);

        // Any value other than "0" shows the first name box and labels the other box "Last Name".
        // A value of "0" hides the first name and relabels the box "Business Name". The last name
        // width is 340 pixels in both layouts.
        if (!mNeedFirst.Equals("0"))
        {
            txtFirstName.Visible = true;
            txtLastName.Width = Unit.Pixel(340);

            lblFirstName.Visible = true;
            lblLastName.Text = "Last Name";
        } else {
            lblFirstName.Visible = false;
            lblLastName.Text = "Business Name";

            txtFirstName.Visible = false;
            txtLastName.Width = Unit.Pixel(340);
        }
    }

    /// <summary>
    /// Copies the site name and address into the responsible party fields.
    /// </summary>
    protected void btnCopySite_Click(object sender, EventArgs e)
    {
        try
        {
            // The site fields are trimmed and uppercased in place first, so the copies below match
            // what the user now sees. The zip code and phones are copied unchanged.
            txtLastName.Text = txtLastName.Text.Trim().ToUpper();
            txtFirstName.Text = txtFirstName.Text.Trim().ToUpper();
            txtStreet.Text = txtStreet.Text.Trim().ToUpper();
            txtStrNum.Text = txtStrNum.Text.Trim().ToUpper();
            txtSuite.Text = txtSuite.Text.Trim().ToUpper();
            txtCity.Text = txtCity.Text.Trim().ToUpper();
            txtState.Text = txtState.Text.Trim().ToUpper();
            txtZip.Text = txtZip.Text.Trim().ToUpper();

            txtRPLastName.Text = txtLastName.Text.Trim().ToUpper();
            txtRPFirstName.Text = txtFirstName.Text.Trim().ToUpper();
            txtRPStrNum.Text = txtStrNum.Text.Trim().ToUpper();
            txtRPStreet.Text = txtStreet.Text.Trim().ToUpper();
            txtRPSuite.Text = txtSuite.Text.Trim().ToUpper();
            txtRPCity.Text = txtCity.Text.Trim().ToUpper();
            txtRPState.Text = txtState.Text.Trim().ToUpper();
            txtRPZip.Text = txtZip.Text;
            txtRPPhone1.Text = txtPhone1.Text;
            txtRPPhone2.Text = txtPhone2.Text;
            txtRPEmail.Text = txtEmail.Text.Trim();

            // Re-runs the full validation, so a copy can enable Submit. Any exception is
            // swallowed, which can leave the copy only partly done.
            btnSubmit.Enabled = EnableSubmit();
        } catch {
        }
    }

    protected void btnSubmit_Click(object sender, EventArgs e)
    {
        // Must be set before validateAddress, which may overwrite it with the geocode jurisdiction
        // when LoadAgencyFromGeoCodeTable is TRUE.
        mNewAgency = "<Default>";

        try
        {
            // Clears messages left by earlier postbacks before validating again.
            pnlBadAddress.Controls.Clear();

            // Becomes true when the address failed geocoding but was accepted anyway. It adds a
            // warning line to the note entry.
            bool mForceAccount = false;

            // ------------------ validate the address ---------------

            string mStrNum = txtStrNum.Text.ToUpper().Trim();
            string mStreet = txtStreet.Text.ToUpper().Trim();

            // bWhileAdding is true, so validateAddress moves the user back to the first tab only
            // when HideValidateButton is TRUE.
            tValidate mOk = this.validateAddress(mStrNum, mStreet, true);

            switch (mOk)
            {
                // An account already exists at this address, so the submit stops and nothing is
                // written.
                case tValidate.FoundInCW:

                    pnlBadAddress.ForeColor = System.Drawing.Color.Red;
                    pnlBadAddress.Controls.Add(new LiteralControl("Account was NOT added at this time"));

                    TabContainer1.ActiveTabIndex = 0;
                    // Setting ActiveTabIndex in code raises no ActiveTabChanged event, so the
                    // handler is called by hand to reset the Previous, Next and Submit buttons.
                    TabContainer1_ActiveTabChanged(new object(), new EventArgs());

                    return;


                case tValidate.IncompleteAddr:
                    // Error message set inside the routine

                    pnlBadAddress.ForeColor = System.Drawing.Color.Red;
                    pnlBadAddress.Controls.Add(new LiteralControl("Account was NOT added at this time"));

                    TabContainer1.ActiveTabIndex = 0;
                    TabContainer1_ActiveTabChanged(new object(), new EventArgs());

                    return;


                // A failed geocode stops the submit only when RejectInvalidAddresses is TRUE.
                // Otherwise the account is added and flagged through mForceAccount.
                case tValidate.NotFoundInGeoCode:

                    // If we are rejecting invlaid addresses then we have to exit here
                    // Error message set inside the routine

                    try
                    {
                        // If either setting is missing, the catch falls through, and the account
                        // is treated as forced rather than rejected.
                        bool mReject = ConfigurationManager.AppSettings["RejectInvalidAddresses"].ToString().ToUpper().Equals("TRUE");

                        if (mReject)
                        {
                            string mTF = ConfigurationManager.AppSettings["TollFreeNumber"].ToString();

                            pnlBadAddress.Controls.Clear();
                            pnlBadAddress.ForeColor = System.Drawing.Color.Red;
                            pnlBadAddress.Controls.Add(new LiteralControl("WARNING: The submitted address was <u>NOT</u> found as valid. Only new Accounts with valid addresses can be added Online. Unable to add the Account at this time. For additional assistance please call: " + mTF));

                            TabContainer1.ActiveTabIndex = 0;
                            TabContainer1_ActiveTabChanged(new object(), new EventArgs());

                            return;
                        }
                    }
                    catch
                    {
                    }

                    mForceAccount = true;
                    
                    break;

                // All four tValidate values have their own case, so this branch is reached only
                // for a value outside the enum.
                default:
                    // Display the messages
                    // No need to switch tabs because we only get a error when submitting

                    pnlBadAddress.ForeColor = System.Drawing.Color.Red;
                    pnlBadAddress.Controls.Add(new LiteralControl("An unspecified error occurred. This Account was NOT added at this time."));

                    TabContainer1.ActiveTabIndex = 0;
                    TabContainer1_ActiveTabChanged(new object(), new EventArgs());

                    return;


                case tValidate.OKToAdd:
                    // Continue with the add
                    break;
            }

            string mLicFee = lblFee.Text;
            // Only the "$" is removed before parsing, so the current culture must accept the
            // remaining text. For example, "$1,234.50" becomes "1,234.50", which parses as 1234.5
            // under en-US.
            double mLicFeeAmt = System.Convert.ToDouble(mLicFee.Replace("$", ""));

            // These hold company numbers set by getCBValue, with "-1" for none. A box holds
            // whatever text the markup gave it if its list was never changed.
            string mMonitored = txtMonitoredBy.Text;
            string mSold = txtSoldBy.Text;
            string mServiced = txtServicedBy.Text;
            string mInstalled = txtInstalledBy.Text;

            // The number is always allocated under "<Default>", whatever agency validation chose.
            // An empty result skips every write below and leads to the exception that follows this
            // block.
            string mAlarmNo = data.getNextARACNum(myDataAccess.NumChoices.AR, "<Default>");

            if (!mAlarmNo.Equals(""))
            {
                // Temporarily store the New Acc#. This must only occur when we KNOW that 
                // the user will be logged in RIGHT NOW.
                Session["AlarmNo"] = mAlarmNo;
                // Written to session right away because the preview page and the password lookup
                // depend on this account number.
                Session["LicType"] = "AR";


                string mPhone1 = data.fixPhone(txtPhone1.Text);
                string mPhone2 = data.fixPhone(txtPhone2.Text);

                // Keeps an empty agency from being stored.
                if (mNewAgency.Equals("")) mNewAgency = "<Default>";

                // "Web-Pending" is used unless StatusAddingAccounts is present and non-empty.
                string mPendingStatus = "Web-Pending";

                // A configuration setting overrides the default status
                if (ConfigurationManager.AppSettings["StatusAddingAccounts"] != null)
                {
                    mPendingStatus = ConfigurationManager.AppSettings["StatusAddingAccounts"].ToString();
                }

                if (mPendingStatus.Equals("")) mPendingStatus = "Web-Pending";

                // Creates the account record. The name, street, suite, city, state and comments
                // are uppercased, and both date arguments are today's short date.
                data.addLicenseRecordFull(mNewAgency, mAlarmNo,
                    txtLastName.Text.ToUpper(), txtFirstName.Text.ToUpper(), "", 
                    txtStrNum.Text, "", txtStreet.Text.ToUpper(), "", "", 
                    txtSuite.Text.ToUpper(), txtCity.Text.ToUpper(),
                    txtState.Text.ToUpper(), txtZip.Text, mPhone1, mPhone2,
                    mPendingStatus, cbLocation.Text, mMonitored, mSold, mServiced, mInstalled,
                    txtEmail.Text, DateTime.Today.ToShortDateString(), "", DateTime.Today.ToShortDateString(), "", txtComments.Text.ToUpper(),
                    "", "", "", "", "", "", "", "", "", 0, 0, 0, 0, 0, 0, "",
                    "HmeWrkPh3Ph4", "", "", "", "", "", "", "", "", 0);


                // The password is read straight after the account is created because the email
                // below includes it.
                string mPass = data.getPassword(mAlarmNo, "AR", "");    // Must do this right now!

                /* ============= New Record - add it ================ */

                string mRPPhone1 = data.fixPhone(txtRPPhone1.Text);
                string mRPPhone2 = data.fixPhone(txtRPPhone2.Text);
                string mRPPhone3 = data.fixPhone(txtRPPhone3.Text);
                string mRPPhone4 = data.fixPhone(txtRPPhone4.Text);

                // The responsible party is stored as a related name record with person type
                // "Responsible Party" and license type AR.
                data.addRelatedNameRecord(mNewAgency, mAlarmNo, "Responsible Party", "AR",
                    txtRPLastName.Text.ToUpper(), txtRPFirstName.Text.ToUpper(), "",
                    txtRPStrNum.Text, "", txtRPStreet.Text.ToUpper(), "", "",
                    txtRPSuite.Text.ToUpper(), txtRPCity.Text.ToUpper(),
                    txtRPState.Text.ToUpper(), txtRPZip.Text, mRPPhone1, mRPPhone2, mRPPhone3,
                    mRPPhone4, 0, "HmeWrkPh3Ph4", txtRPEmail.Text,
                    "", "", "", "", "", "", "", "", "", 0, "", "", "", "", "");

                /* ----------------------------- Custom Fields --------------------------- */

                string mCF1Value = txtCustom1.Text.Trim();
                // Each custom value goes to the column kept in the label ToolTip, and its caption
                // is the label text.
                string mCF2Value = txtCustom2.Text.Trim();

                string mCustomField1Label = lblCustom1.Text;
                string mCustomField2Label = lblCustom2.Text;

                string mCF1Name = lblCustom1.ToolTip;
                string mCF2Name = lblCustom2.ToolTip;

                // A custom field that is hidden or not configured has an empty ToolTip, so
                // loadCustomFields returns without doing anything.
                loadCustomFields(mAlarmNo, mCF1Name, mCustomField1Label, mCF1Value);
                loadCustomFields(mAlarmNo, mCF2Name, mCustomField2Label, mCF2Value);

                /* --------------------- Update the Contact records ---------------------- */

                if (!txtC1LastName.Text.Equals(""))
                {
                    // A contact is added only when a last name was entered and lblC1PersonID is
                    // empty.
                    if (lblC1PersonID.Text.Equals(""))
                    {
                        string mC1Phone1 = data.fixPhone(txtC1Phone1.Text);
                        string mC1Phone2 = data.fixPhone(txtC1Phone2.Text);
                        string mC1Phone3 = data.fixPhone(txtC1Phone3.Text);
                        string mC1Phone4 = data.fixPhone(txtC1Phone4.Text);

                        data.addRelatedNameRecord(mNewAgency, mAlarmNo, "Contact", "AR",
                            txtC1LastName.Text.ToUpper(), txtC1FirstName.Text.ToUpper(), "",
                            txtC1StrNum.Text, "", txtC1Street.Text.ToUpper(), "", "",
                            txtC1Suite.Text.ToUpper(), txtC1City.Text.ToUpper(),
                            txtC1State.Text.ToUpper(), txtC1Zip.Text, mC1Phone1, mC1Phone2, mC1Phone3,
                            mC1Phone4, 0, "HmeWrkPh3Ph4", txtC1Email.Text,
                            "", "", "", "", "", "", "", "", "", 0, "", "", "", "", "");
                    }
                }

                if (!txtC2LastName.Text.Equals(""))
                {
                    // Contact 2 follows the same rule as contact 1.
                    if (lblC2PersonID.Text.Equals(""))
                    {
                        string mC2Phone1 = data.fixPhone(txtC2Phone1.Text);
                        string mC2Phone2 = data.fixPhone(txtC2Phone2.Text);
                        string mC2Phone3 = data.fixPhone(txtC2Phone3.Text);
                        string mC2Phone4 = data.fixPhone(txtC2Phone4.Text);

                        data.addRelatedNameRecord(mNewAgency, mAlarmNo, "Contact", "AR",
                            txtC2LastName.Text.ToUpper(), txtC2FirstName.Text.ToUpper(), "",
                            txtC2StrNum.Text, "", txtC2Street.Text.ToUpper(), "", "",
                            txtC2Suite.Text.ToUpper(), txtC2City.Text.ToUpper(),
                            txtC2State.Text.ToUpper(), txtC2Zip.Text, mC2Phone1, mC2Phone2, mC2Phone3,
                            mC2Phone4, 0, "HmeWrkPh3Ph4", txtC2Email.Text,
                            "", "", "", "", "", "", "", "", "", 0, "", "", "", "", "");
                    }
                }

                /* ------------------------------------------------------------------------- */
                string mActionStatusCode = "Web-Pending";

                // Tomorrow's date serves as the reminder date, which also groups the notes lookup
                // below.
                string mReminderDate = DateTime.Today.AddDays(1).ToShortDateString();

                // Records the fee for the new account. The returned id is used later to log the
                // email, and an empty id skips that log.
                string mActID = data.addActionRecord(mNewAgency, mAlarmNo, "AR", mActionStatusCode,
                    mLicFeeAmt.ToString(), "0", "0", "0", true, "", "", 0, 0, 0, 
                    "", "", 0, "", "Account added Online", "", "", 0, 0, 0);


                // The notes popup is on by default. It is turned off only when ShowPopUpWhenAdding
                // is present and not TRUE.
                bool mShowPopUpWhenAdding = true;

                // Override based on a configuration setting - default = SHOW the popup
                if (ConfigurationManager.AppSettings["ShowPopUpWhenAdding"] != null)
                {
                    mShowPopUpWhenAdding = ConfigurationManager.AppSettings["ShowPopUpWhenAdding"].ToString().ToUpper().Equals("TRUE");
                }


                /* ------------------------------------------------------------------------- */
                if (mShowPopUpWhenAdding)
                {
                    string mLetterType = "Online Registrations";

                    // Session["JurisdictionName"] must be set. Otherwise ToString throws and the
                    // outer catch reports an error after the records above have already been
                    // written.
                    string mNoteHeading = "These " + Session["JurisdictionName"].ToString() + " Account(s) " + mLetterType + "\r\n";

                    string mNoteEntry = "Account: " + mAlarmNo + "\r\n";

                    mNoteEntry += "Name: " + txtLastName.Text + "\r\n";
                    mNoteEntry += "Address: " + txtStrNum.Text + " " + txtStreet.Text + "\r\n";

                    if (mForceAccount)
                    {
                        mNoteEntry += "\r\nWARNING: Address did not GeoCode\r\n";
                    }

                    // Looks for a note with this letter type and tomorrow's reminder date. An
                    // empty first value means none exists, so a new note is created with the
                    // heading. Otherwise only the new entry is appended to the existing note text.
                    string[] retVals = data.getXXFields("SELECT AutoCount1, Notes FROM ALARM_NOTES WHERE LetterType = '" + mLetterType + "' AND reminderDate = " + data.searchDate(mReminderDate), 2);

                    if (retVals[0].Equals(""))
                    {
                        // When validation replaced the agency, the note is filed under "<ALL>".
                        // With the default agency it is filed under "<Default>".
                        if (!mNewAgency.Equals("<Default>"))
                        {
                            data.addNotesRecord("<ALL>", "<ALL>", "Online", mReminderDate, mLetterType, DateTime.Today.ToShortDateString(), mNoteHeading + mNoteEntry, false);
                        } else {
                            data.addNotesRecord(mNewAgency, "<ALL>", "Online", mReminderDate, mLetterType, DateTime.Today.ToShortDateString(), mNoteHeading + mNoteEntry, false);
                        }
                    } else {
                        string mNotes = retVals[1];
                        string mNoteID = retVals[0];

                        data.updateNotesRecord(mNoteID, mNotes, mNoteEntry, mReminderDate, "<ALL>");
                    }
                }

                // The whole email step is inside its own try, so a mail failure never blocks the
                // redirect to the preview page.
                try
                {
                    string mEmailAdd = txtEmail.Text.Trim();

                    // Falls back to the responsible party's email when the site email is empty.
                    // With neither address, no mail is sent.
                    if (mEmailAdd.Equals("")) mEmailAdd = txtRPEmail.Text.Trim();

                    if (!mEmailAdd.Equals(""))
                    {

                        string mMailHost = ConfigurationManager.AppSettings["SMTPServer"].ToString();

                        string mFromName = ConfigurationManager.AppSettings["JurisdictionName"].ToString();
                        string mFromEmailAddress = ConfigurationManager.AppSettings["ContactUsEmail"].ToString();

                        // A built-in fallback sender is used when ContactUsEmail is empty.
                        if (mFromEmailAddress.Equals("")) mFromEmailAddress = "registrations@mail.example";

                        // An empty SMTPServer setting turns off the notification email.
                        if (!mMailHost.Equals(""))
                        {
                            string mBody = "Thank you for registering online." + "\r\n\r\nYour Permit/Account Number is: "
                                + mAlarmNo + "\r\nYour current password is: " + mPass
                                + "\r\n\r\n All passwords are Case SenSiTive";

                            string mSubject = mFromName + " Online Registration Response";

                            try
                            {
                                // A missing or failing optional setting leaves the default subject
                                // and body. Anything already applied before the failure, such as
                                // the subject override, is kept.
                                string mOverrideSubject = ConfigurationManager.AppSettings["SubjectLineForNewOnlineRegistrationEmails"].ToString();

                                if (!mOverrideSubject.Equals("")) mSubject = mOverrideSubject;

                                string mBodyType = ConfigurationManager.AppSettings["LetterBodyForNewOnlineRegistrationEmails"].ToString();

                                if (!mBodyType.Equals(""))
                                {
                                    string mLetterFromFile = data.getOneField("SELECT Body FROM LU2_ALARM_LETTERS WHERE LetterType = '" + mBodyType + "'", false);

                                    if (!mLetterFromFile.Equals(""))
                                    {
                                        // The letter body is stored as RTF. A Windows Forms
                                        // RichTextBox converts it to plain text, and the account
                                        // number and password are then appended.
                                        RichTextBox tmpRTF = new RichTextBox();

                                        tmpRTF.Rtf = mLetterFromFile;

                                        string mTextFromRTF = tmpRTF.Text;

                                        if (!mTextFromRTF.Equals(""))
                                        {
                                            mBody = mTextFromRTF;
                                            mBody += "\r\n\r\nYour Permit/Account Number is: "
                                               + mAlarmNo + "\r\nYour current password is: " + mPass
                                               + "\r\n\r\n All passwords are Case SenSiTive";
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }


                            MailMessage oMsg = new MailMessage();

                            oMsg.From = new MailAddress(mFromEmailAddress);
                            oMsg.To.Add(new MailAddress(mEmailAdd));
                            oMsg.Subject = mSubject;
                            oMsg.Body = mBody;


                            SmtpClient oMailer = new SmtpClient();

                            oMailer.Host = mMailHost;

                            // Sent synchronously. Any SMTP exception lands in the catch and is
                            // ignored.
                            oMailer.Send(oMsg);

                            oMsg = null;
                            oMailer = null;

                            if (!mActID.Equals(""))
                            {
                                // Logs the time and recipient of the email on the action record
                                // created above.
                                data.updateActionItemizedStatement(mActID, "Email notification sent " + DateTime.Now.ToString() + " to:" + mEmailAdd);
                            }
                        }
                    }

                }
                catch
                {
                    // Do nothing
                }

            }


            // Reached when no account number could be allocated. The catch below turns this into
            // the error text on the page.
            if (mAlarmNo.Equals("")) throw new Exception("No new account number could be obtained");

            // Redirect to the preview page so they can check their info right away

            Session["AlarmNo"] = mAlarmNo;

            // The preview page reads Session["AlarmNo"] to show the new account.
            Response.Redirect("../RegForm/RegFormPreview.aspx");

        } catch (Exception mE)
        {
            Response.Write("An error occurred storing the new account" + "\r\n" + mE.Message);
            Response.End();
        }
    }

    /// <summary>
    /// mCustomFieldName is the field in ALARM_LICENSES (e.g. CUSTOM2) or in ALARM_RELATED_NAMES (e.g. ID1)
    /// mCustomFieldLabel is the caption; captions in ALARM_RELATED_NAMES are stored in mCustomFieldName + "Caption"
    /// The values come from the application settings
    /// </summary>
    private void loadCustomFields(string mAlarmNo, string mCustomFieldName, string mCustomFieldLabel, string mCustomFieldValue)
    {
        // A hidden or unconfigured custom field has no column name, so there is nothing to update.
        if (mCustomFieldName.Equals("")) return;     // nothing to do

        try
        {
            string mRPField = "";

            // If these values are hard coded then you have to update this code and hard code them here too
            switch (mCustomFieldName.ToUpper())
            {
                case "CUSTOM1":
                case "CUSTOM2":
                case "CUSTOM3":
                case "CUSTOM4":
                case "CUSTOM5":
                case "CUSTOM6":
                    // CUSTOM columns live on the account row. Single quotes in the value are
                    // doubled, so O'NEIL is stored as O''NEIL in the SQL text.
                    data.UpdateRecord("UPDATE ALARM_LICENSES Set " + mCustomFieldName + " = '" + 
                        mCustomFieldValue.Replace("'", "''") + "' WHERE AlarmNo = '" + mAlarmNo + "'");
                    break;

                case "ID1":
                case "ID2":
                    // ID columns live on the responsible party row, and the caption goes into the
                    // matching column, for example ID1 and ID1Caption.
                    mRPField = mCustomFieldName + "Caption";
                    data.UpdateRecord("UPDATE ALARM_RELATED_NAMES Set " + mCustomFieldName + " = '" +
                        mCustomFieldValue.Replace("'", "''") + "', " + mRPField + " = '" +
                        mCustomFieldLabel.Replace("'", "''") + "' WHERE persontype = 'Responsible Party' AND LicType = 'AR' AND AlarmNo = '" + mAlarmNo + "'");
                    break;
            }
        } catch
        {
            // Do nothing - just don't update the field
        }
    }


    protected void cbMonitoredBy_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Stores only the company number taken from the selected item text, or "-1" for the none
        // entry.
        txtMonitoredBy.Text = getCBValue(cbMonitoredBy.SelectedValue);
    }

    protected void cbSoldBy_SelectedIndexChanged(object sender, EventArgs e)
    {
        txtSoldBy.Text = getCBValue(cbSoldBy.SelectedValue);
    }

    protected void cbServicedBy_SelectedIndexChanged(object sender, EventArgs e)
    {
        txtServicedBy.Text = getCBValue(cbServicedBy.SelectedValue);
    }

    protected void cbInstalledBy_SelectedIndexChanged(object sender, EventArgs e)
    {
        txtInstalledBy.Text = getCBValue(cbInstalledBy.SelectedValue);
    }

    /// <summary>
    /// Extracts the number from item text. For "NAME - (123)", the last " - (" is found, the text
    /// after those four characters is "123)", and removing ")" gives "123". The none entry gives
    /// "-1", and text without the marker also gives "-1". Searching from the end keeps company
    /// names that contain " - (" working.
    /// </summary>
    protected string getCBValue(string mItem)
    {
        string mRetVal = "-1";

        int mFound = mItem.LastIndexOf(" - (");

        if (mFound > -1)
        {
            mRetVal = mItem.Substring(mFound + 4).Trim();
            mRetVal = mRetVal.Replace(")", "").Trim();
        }
        else
        {
            mRetVal = "-1";
        }

        return mRetVal;
    }


    protected void btnValidate_Click(object sender, EventArgs e)
    {
        // bWhileAdding is false, so a failure always returns to the first tab. The result is only
        // shown on screen and the returned value is ignored.
        this.validateAddress(txtStrNum.Text, txtStreet.Text, false);
    }

    /// <summary>
    /// Returns enum tValidate
    /// </summary>
    protected tValidate validateAddress(string mStrNum, string mStreet, bool bWhileAdding)
    {
        // The site fields are normalized in place. The duplicate check below reads the normalized
        // txtStrNum and txtStreet, while the geocode queries use the mStrNum and mStreet values
        // passed by the caller.
        txtLastName.Text = txtLastName.Text.Trim().ToUpper();
        txtFirstName.Text = txtFirstName.Text.Trim().ToUpper();
        txtStreet.Text = txtStreet.Text.Trim().ToUpper();
        txtStrNum.Text = txtStrNum.Text.Trim().ToUpper();
        txtSuite.Text = txtSuite.Text.Trim().ToUpper();
        txtCity.Text = txtCity.Text.Trim().ToUpper();
        txtState.Text = txtState.Text.Trim().ToUpper();
        txtZip.Text = txtZip.Text.Trim().ToUpper();

        // Geocode checking is off unless ValidateAddresses is TRUE. When it is off, every complete
        // address that is not already on file passes.
        bool mValidateAddresses = false;

        // Default is False - we need to validate addresses
        try
        {
            if (ConfigurationManager.AppSettings["ValidateAddresses"] != null) {
               mValidateAddresses = ConfigurationManager.AppSettings["ValidateAddresses"].ToString().ToUpper().Equals("TRUE");
            }
        } catch {
        }

        // The geocode jurisdiction replaces the agency only when LoadAgencyFromGeoCodeTable is
        // TRUE.
        bool mReferToAgency = false;
        // DEFAULT is False - becuase we still need to allow this feature to use the default agency

        try
        {
            if (ConfigurationManager.AppSettings["LoadAgencyFromGeoCodeTable"] != null)
            {
                mReferToAgency = ConfigurationManager.AppSettings["LoadAgencyFromGeoCodeTable"].ToString().ToUpper().Equals("TRUE");
            }
        }
        catch
        {
        }

        pnlBadAddress.Controls.Clear();

        // Every return path below clears this placeholder and writes its own message.
        pnlBadAddress.Controls.Add(new LiteralControl("Validation in progess..."));

        string mTFN = "";

        // TollFreeNumber is optional here and becomes part of the messages, empty when missing.
        if (ConfigurationManager.AppSettings["TollFreeNumber"] != null)
        {
            mTFN = ConfigurationManager.AppSettings["TollFreeNumber"].ToString();
        }

        // A separate data access object is created here, so this method also works when called
        // from the AJAX path.
        myDataAccess mData = new myDataAccess(Session["connectionString"].ToString());

        try
        {
            // Only emptiness is checked here. A street number such as "12A" passes this test and
            // is handled by the parse below.
            if (mStrNum.Equals("") || mStreet.Equals(""))
            {
                txtStrNum.BackColor = System.Drawing.Color.LightYellow;
                txtStreet.BackColor = System.Drawing.Color.LightYellow;

                pnlBadAddress.Controls.Clear();
                pnlBadAddress.ForeColor = System.Drawing.Color.Red;
                pnlBadAddress.Controls.Add(new LiteralControl("You must enter a numeric street number and a street name before validation can occur"));

                mData = null;

                // The tab and button reset runs for the Validate button and EnableSubmit, or
                // during submit only when HideValidateButton is TRUE. That key must exist here.
                if (!bWhileAdding || ConfigurationManager.AppSettings["HideValidateButton"].ToString().ToUpper().Equals("TRUE"))
                {
                    TabContainer1.ActiveTabIndex = 0;

                    btnPrevious.Enabled = false;
                    btnNext.Enabled = true;
                    btnSubmit.Enabled = false;

                    txtStrNum.Focus();
                }

                return tValidate.IncompleteAddr;
            }

            /* -------------------------------------------------------------------------- */
            /* ------------------ Need to check all Statuses to ignore ------------------ */
            string mStatusToFind = "";
            string mStatusToIgnore = "";

            try
            {
                mStatusToIgnore = ConfigurationManager.AppSettings["StatusTypesToBeIgnored"].ToString();
            }
            catch
            {
            }

            // The setting is inserted as-is into an SQL IN list, so it must already be quoted. For
            // example, 'Closed','Void' gives " (Not CurrentStatus IN ('Closed','Void')) AND ",
            // which excludes accounts in those statuses from the duplicate check.
            if (!mStatusToIgnore.Equals("")) mStatusToFind = " (Not CurrentStatus IN (" + mStatusToIgnore + ")) AND ";

            string mRetVal = "";

            // When the suite-matching setting is TRUE, an existing account matches only if the
            // suite is also the same. That key must exist.
            if (ConfigurationManager.AppSettings["IncludeSuiteInCryWolfMatch"].ToString().ToUpper().Equals("TRUE"))
            {
                mRetVal = mData.getOneField("SELECT AlarmNo FROM ALARM_LICENSES WHERE " + mStatusToFind + " StrNum = '" + txtStrNum.Text.Replace("'", "''") +
                    "' AND FullStreet = '" + txtStreet.Text.Replace("'", "''") + "' AND Suite = '" + txtSuite.Text.Replace("'", "''") + "'", false);
            } else {
                mRetVal = mData.getOneField("SELECT AlarmNo FROM ALARM_LICENSES WHERE " + mStatusToFind + " StrNum = '" + txtStrNum.Text.Replace("'", "''") +
                    "' AND FullStreet = '" + txtStreet.Text.Replace("'", "''") + "'", false);
            }

            // Any existing account number returned means the address is already on file.
            if (!mRetVal.Equals(""))
            {
                // The account exists and has same address - suggest already licensed
                pnlBadAddress.Controls.Clear();
                pnlBadAddress.ForeColor = System.Drawing.Color.Red;

                txtStrNum.BackColor = System.Drawing.Color.LightSalmon;
                txtStreet.BackColor = System.Drawing.Color.LightSalmon;

                pnlBadAddress.Controls.Add(new LiteralControl("An Account with this address already exists in the CryWolf database. You will not be able to register online at this time." + "<br />" + 
                                                                                        "Please call " + mTFN + " if you have any questions."));

                mData = null;

                if (!bWhileAdding || ConfigurationManager.AppSettings["HideValidateButton"].ToString().ToUpper().Equals("TRUE"))
                {
                    TabContainer1.ActiveTabIndex = 0;

                    btnPrevious.Enabled = false;
                    btnNext.Enabled = true;
                    btnSubmit.Enabled = false;

                    txtStrNum.Focus();
                }

                return tValidate.FoundInCW;
            }


            /* -------------------------------------------------------------------------- */
            /* ------------------------------ Validate GeoCode -------------------------- */
            /* -------------------------------------------------------------------------- */

            string[] retVals;
            string mJuris, mValue;
            int mI = -1;

            try
            {
                // "0012" parses to 12. "12A" or an empty box throws and leaves -1.
                mI = System.Convert.ToInt32(txtStrNum.Text);
            }
            catch
            {
                // Stays -1 - no way to parse out the St#, so it can not GeoCode
            }

            // With ValidateAddresses off, nothing inside this block runs and the address is
            // accepted. With it on and a street number that did not parse, the range test below
            // uses -1.
            if (!mI.Equals(-1) || mValidateAddresses)
            {
                /* --------------------------------------------------------------------- */
                /* ------------ Validate Exact Street and Number Match ----------------- */
                /* --------------------------------------------------------------------- */

                if (mValidateAddresses)
                {
                    // A row matches when sFrom is at most the number and sThru is at least the
                    // number on the exact street. For example, 150 matches a row for 100 to 198 on
                    // MAIN ST.
                    retVals = mData.getXXFields("SELECT AutoCount1, Jurisdiction FROM LU2_xGEOCODE WHERE sFrom <= " +
                        mI.ToString() + " AND sThru >= " + mI.ToString() + " AND FullStreet = '" + mStreet.Replace("'", "''") + "'", 2);

                    // getXXFields returns the two requested columns in order. An empty key means
                    // no geocode row was found.
                    mValue = retVals[0].Trim();      // This is the address key - only need to know if found or not
                    mJuris = retVals[1].Trim();

                    if (mValue.Equals(""))      // Did not GeoCode
                    {
                        string tmpStreet = mStreet;
                        int mC = 0;

                        try
                        {
                            mC = System.Convert.ToInt32(ConfigurationManager.AppSettings["NumberOfStreetCharactersToSearch"].ToString());
                        }
                        catch
                        {
                            // Do nothing
                        }

                        // The prefix length defaults to 4 when the setting is missing, invalid or
                        // 0. For example, "MAIN ST" is searched as "MAIN%".
                        if (mC.Equals(0)) mC = 4;   // Default value
                        if (mStreet.Length > mC) tmpStreet = tmpStreet.Substring(0, mC);

                        int mMax = 0;

                        try
                        {
                            mMax = System.Convert.ToInt32(ConfigurationManager.AppSettings["MaximumRowsReturned"].ToString());
                        }
                        catch
                        {
                            // Do nothing
                        }

                        // The row cap defaults to 50 when the setting is missing, invalid or 0.
                        if (mMax.Equals(0)) mMax = 50;

                        OleDbDataReader mReader = mData.myDataReader("SELECT TOP " + mMax.ToString() + 
                            " sFrom, sThru, FullStreet FROM LU2_xGEOCODE WHERE FullStreet LIKE '" +
                            tmpStreet.Replace("'", "''") + "%' ORDER By FullStreet, sFrom");

                        // No street even starts with the prefix, so no suggestions can be offered.
                        if (!mReader.HasRows)
                        {
                            mReader.Close();

                            // At this point we can not get ANYWHERE close - this address address is just BAD
                            txtStrNum.BackColor = System.Drawing.Color.LightSalmon;
                            txtStreet.BackColor = System.Drawing.Color.LightSalmon;

                            pnlBadAddress.Controls.Clear();
                            pnlBadAddress.ForeColor = System.Drawing.Color.Red;

                            if (ConfigurationManager.AppSettings["RejectInvalidAddresses"].ToString().ToUpper().Equals("TRUE"))
                            {
                                pnlBadAddress.Controls.Add(new LiteralControl("This address was not found within the jurisdictional boundaries." + "<br />" + 
                                    "You can not register online unless the address is valid. For assistance you can contact us at " + mTFN));
                            } else {
                                pnlBadAddress.Controls.Add(new LiteralControl("This address was not found within the jurisdictional boundaries." + "<br />" +
                                    "You may not want to register online until you contact us at " + mTFN));
                            }

                            if (!bWhileAdding || ConfigurationManager.AppSettings["HideValidateButton"].ToString().ToUpper().Equals("TRUE"))
                            {
                                // Here the user is moved back to the first tab only when invalid
                                // addresses are rejected, so a non-rejecting site keeps the user
                                // where they are.
                                if (ConfigurationManager.AppSettings["RejectInvalidAddresses"].ToString().ToUpper().Equals("TRUE"))
                                {
                                    TabContainer1.ActiveTabIndex = 0;

                                    btnPrevious.Enabled = false;
                                    btnNext.Enabled = true;
                                    btnSubmit.Enabled = false;

                                    txtStrNum.Focus();
                                }
                            }

                            mData = null;
                            return tValidate.NotFoundInGeoCode;
                        }
                        else
                        {
                            // None of the streets are as submitted - but there are street with an address range
                            // that includes the number - suggest an alternate (Validate = True and street dose not match and no sFrom set)
                            // Reject = True or False

                            cbStreetList.Items.Clear();

                            // The first item has the value " ", which trims to empty.
                            // cbStreetList_SelectedIndexChanged ignores it, so choosing it changes
                            // nothing.
                            cbStreetList.Items.Add(new ListItem("Select Street ", " "));


                            // ReturnDistinctStreetsOnly must exist. When TRUE, the list shows each
                            // street name once. Otherwise each range row is listed, with text such
                            // as "100 - 198  MAIN ST" and the value "MAIN ST".
                            if (ConfigurationManager.AppSettings["ReturnDistinctStreetsOnly"].ToString().ToUpper().Equals("TRUE"))
                            {
                                // Expect List to be close to straight alphabetical and to display ONLY complete street names

                                mReader.Close();

                                // The first reader is closed and replaced by a DISTINCT query with
                                // the same prefix and cap.
                                mReader = mData.myDataReader("SELECT DISTINCT TOP " + mMax.ToString() + 
                                    " FullStreet FROM LU2_xGEOCODE WHERE FullStreet LIKE '" + tmpStreet.Replace("'", "''") +
                                    "%' ORDER By FullStreet");

                                ListItem mLI;

                                while (mReader.Read())
                                {
                                    mLI = new ListItem(mReader["FullStreet"].ToString(), mReader["FullStreet"].ToString());

                                    cbStreetList.Items.Add(mLI);
                                }
                            }
                            else
                            {
                                // With this option you can get duplicates - the list is a little more confusing
                                // but shows the different address ranges for each street

                                while (mReader.Read())
                                {
                                    ListItem mLI = new ListItem(mReader["sFrom"].ToString() + " - " + mReader["sThru"].ToString() + "  "
                                        + mReader["FullStreet"].ToString(), mReader["FullStreet"].ToString());

                                    cbStreetList.Items.Add(mLI);
                                }
                            }

                            // Both branches close the reader that was last opened.
                            mReader.Close();

                            txtStrNum.BackColor = System.Drawing.Color.LightSalmon;
                            txtStreet.BackColor = System.Drawing.Color.LightSalmon;

                            cbStreetList.Visible = true;

                            pnlBadAddress.Controls.Clear();
                            pnlBadAddress.ForeColor = System.Drawing.Color.Red;
                            
                            if (ConfigurationManager.AppSettings["RejectInvalidAddresses"].ToString().ToUpper().Equals("TRUE"))
                            {
                                pnlBadAddress.Controls.Add(new LiteralControl("The requested address was not found. Only valid addresses can be accepted. Please review the above list of valid address ranges for the street you require." + "<br />"));
                            } else {
                                pnlBadAddress.Controls.Add(new LiteralControl("The requested address was not found. You may wish to review the above list of valid address ranges for the street you require." + "<br />"));
                            }

                            mData = null;

                            if (!bWhileAdding || ConfigurationManager.AppSettings["HideValidateButton"].ToString().ToUpper().Equals("TRUE"))
                            {
                                if (ConfigurationManager.AppSettings["RejectInvalidAddresses"].ToString().ToUpper().Equals("TRUE"))
                                {
                                    TabContainer1.ActiveTabIndex = 0;

                                    btnPrevious.Enabled = false;
                                    btnNext.Enabled = true;
                                    btnSubmit.Enabled = false;

                                    txtStrNum.Focus();
                                }
                            }

                            // Suggestions count as not found. The caller decides, through
                            // RejectInvalidAddresses, whether the account can still be added.
                            return tValidate.NotFoundInGeoCode;
                        }
                    }
                    else
                    {
                        // Found the address - it is ok
                        
                        // This is needed to establish the mNewAgency variable then stored in ALARM_LICENSES
                        if (mReferToAgency)
                        {
                            // An empty jurisdiction keeps the agency that btnSubmit_Click already
                            // set.
                            if (!mJuris.Equals("")) mNewAgency = mJuris;
                        }
                    }
                }
            }

            // Success path, reached when the address is complete, not on file, and either geocoded
            // or not checked.
            pnlBadAddress.Controls.Clear();
            pnlBadAddress.ForeColor = System.Drawing.Color.Green;

            txtStrNum.BackColor = System.Drawing.Color.LightGreen;
            txtStreet.BackColor = System.Drawing.Color.LightGreen;

            if (ConfigurationManager.AppSettings["RejectInvalidAddresses"].ToString().ToUpper().Equals("TRUE"))
            {
                pnlBadAddress.Controls.Add(new LiteralControl("Address validation successfully completed"));
            } else {
                pnlBadAddress.Controls.Add(new LiteralControl("Address accepted"));
            }

            /* -------------------------------------------------------------------------- */
            if (!bWhileAdding)
            {
                // The focus moves to the suite box only for interactive validation, not during
                // submit.
                txtSuite.Focus();
            }

            if (cbStreetList.Visible.Equals(true))
            {
                // Any suggestion list left from an earlier failed attempt is hidden once the
                // address passes.
                cbStreetList.Visible = false;
            }

            return tValidate.OKToAdd;
        }
        catch (Exception mE)
        {
            // Errors are shown in the panel, and the method falls through to return
            // IncompleteAddr, which both callers treat as a failure.
            pnlBadAddress.Controls.Clear();

            pnlBadAddress.ForeColor = System.Drawing.Color.Red;
            pnlBadAddress.Controls.Add(new LiteralControl("An error occurred validating the address<br />" + mE.Message));
        }


        mData = null;
        return tValidate.IncompleteAddr;
    }

    /* ------------------------- AJAX code --------------------------------------- */
    [System.Web.Services.WebMethod(EnableSession = true)]
    [ScriptMethod]
    public static string[] GetCompletionList(string prefixText, int count, string contextKey)
    {
        // Autocomplete entry point called from the browser. EnableSession makes Session available
        // to getStreetMatches through HttpContext.Current. The contextKey argument is not used.
        return getStreetMatches(prefixText, count, "");
    }
    /// <summary>
    /// Returns up to iMax distinct street names that start with mFind. When nothing matches, it
    /// returns a single empty string. When an error occurs, it returns a one-element array whose
    /// element is null.
    /// </summary>
    public static string[] getStreetMatches(string mFind, int iMax, string contextKey) 
	{
        try
        {
            myDataAccess mData = new myDataAccess(HttpContext.Current.Session["connectionString"].ToString());

            OleDbDataAdapter oAdapter = mData.myDataAdapter("SELECT DISTINCT TOP " + iMax.ToString() + " FullStreet FROM LU2_xGEOCODE WHERE FullStreet LIKE '" + mFind.Replace("'", "''") + "%' ORDER By FullStreet");

            DataTable oMatches = new DataTable("Matches");

            oAdapter.Fill(oMatches);

            if (oMatches.Rows.Count.Equals(0))
            {
                oAdapter = null;
                oMatches = null;

                return new string[] { "" };
            }

            int mC = oMatches.Rows.Count;

            // The array is sized to the row count, so each row fills exactly one slot in query
            // order.
            string[] retVals = new string[mC];     // Prime the comparison variable with the correct # of items 

            int mIndex = 0;

            foreach (DataRow mRow in oMatches.Rows)
            {
                retVals[mIndex] = mRow[0].ToString();
                mIndex++;
            }

            oMatches = null;

            oAdapter = null;
            mData = null;

            return retVals;
        }
        catch
        {
            return new string[1];
        }
    }

    protected void cbStreetList_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Suggestion values are street names. The placeholder value trims to empty and is ignored.
        string mName = cbStreetList.SelectedValue.Trim();

        if (!mName.Equals(""))
        {
            // The chosen name replaces the street, and the list is hidden. The address is checked
            // again on the next validation, not here.
            txtStreet.Text = mName;
            cbStreetList.Visible = false;
        }
    }

    /* ------------------------- AJAX code --------------------------------------- */

    protected void btnPrevious_Click(object sender, EventArgs e)
    {
        int mI = TabContainer1.ActiveTabIndex;
        mI--;

        // The index is clamped at the first tab, so pressing Previous on tab 0 stays on tab 0.
        if (mI < 0 ) mI = 0;

        TabContainer1.ActiveTabIndex = mI;

        if (TabContainer1.ActiveTabIndex.Equals(0))
        {
            btnPrevious.Enabled = false;
            // Every navigation runs EnableSubmit, which includes the full address validation and
            // its database queries.
            btnSubmit.Enabled = EnableSubmit();
            btnNext.Enabled = true;
        } else
        {
            btnPrevious.Enabled = true;
            btnSubmit.Enabled = EnableSubmit();
            btnNext.Enabled = true;
        }
    }

    protected void btnNext_Click(object sender, EventArgs e)
    {
        int mI = TabContainer1.ActiveTabIndex;
        mI++;

        // The index is clamped at the last tab. With three tabs, Next on index 2 stays on 2.
        if (mI >= TabContainer1.Tabs.Count) mI = TabContainer1.Tabs.Count - 1;

        TabContainer1.ActiveTabIndex = mI;

        if (TabContainer1.ActiveTabIndex.Equals(TabContainer1.Tabs.Count - 1))
        {
            btnPrevious.Enabled = true;
            btnSubmit.Enabled = EnableSubmit();
            btnNext.Enabled = false;
        } else
        {
            btnPrevious.Enabled = true;
            btnSubmit.Enabled = EnableSubmit();
            btnNext.Enabled = true;
        }
    }


    /// <summary>
    /// Sets the Previous, Next and Submit buttons for the active tab: Previous is disabled on the
    /// first tab and Next on the last. Submit is always decided by EnableSubmit. btnSubmit_Click
    /// also calls this directly after it changes tabs in code.
    /// </summary>
    protected void TabContainer1_ActiveTabChanged(object sender, EventArgs e)
    {

        int mI = TabContainer1.ActiveTabIndex;

        if (mI.Equals(0))
        {
            btnPrevious.Enabled = false;
            btnNext.Enabled = true;
            btnSubmit.Enabled = EnableSubmit();
        } else if (TabContainer1.ActiveTabIndex.Equals(TabContainer1.Tabs.Count - 1))
        {
            btnPrevious.Enabled = true;
            btnNext.Enabled = false;
            btnSubmit.Enabled = EnableSubmit();
        } else
        {
            btnPrevious.Enabled = true;
            btnNext.Enabled = true;
            btnSubmit.Enabled = EnableSubmit();
        }
    }


    /// <summary>
    /// Returns true only when the address passes and every required field is filled. As a side
    /// effect, the fields are trimmed, and validateAddress uppercases the site fields and updates
    /// the panel and buttons.
    /// </summary>
    private bool EnableSubmit()
    {
        // This code also pre-cleans the submitted data

        // First clean up the values
        txtLastName.Text = txtLastName.Text.Trim();
        txtFirstName.Text = txtFirstName.Text.Trim();
        txtStreet.Text = txtStreet.Text.Trim();
        txtCity.Text = txtCity.Text.Trim();
        txtState.Text = txtState.Text.Trim();
        txtZip.Text = txtZip.Text.Trim();
        txtEmail.Text = txtEmail.Text.Trim();

        txtRPLastName.Text = txtRPLastName.Text.Trim();
        txtRPFirstName.Text = txtRPFirstName.Text.Trim();
        txtRPStreet.Text = txtRPStreet.Text.Trim();
        txtRPCity.Text = txtRPCity.Text.Trim();
        txtRPState.Text = txtRPState.Text.Trim();
        txtRPZip.Text = txtRPZip.Text.Trim();
        txtRPEmail.Text = txtRPEmail.Text.Trim();

        txtC1LastName.Text = txtC1LastName.Text.Trim();
        txtC1FirstName.Text = txtC1FirstName.Text.Trim();
        txtC2LastName.Text = txtC2LastName.Text.Trim();
        txtC2FirstName.Text = txtC2FirstName.Text.Trim();

        bool mAllOK = true;

        try
        {
            // bWhileAdding is false, so a failing address also moves the user to the first tab and
            // disables Submit inside validateAddress.
            tValidate miOK = this.validateAddress(txtStrNum.Text, txtStreet.Text, false);

            switch (miOK)
            {
                case tValidate.FoundInCW:
                    // Don't know if we will allow this anymore
                    mAllOK = false;
                    break;
                case tValidate.IncompleteAddr:
                    // Can't accept this - must pass basic tests
                    mAllOK = false;
                    break;
                // An address that fails geocoding blocks Submit only when invalid addresses are
                // rejected. Otherwise it counts as acceptable.
                case tValidate.NotFoundInGeoCode:
                    // Valid or force accept?
                    if (ConfigurationManager.AppSettings["RejectInvalidAddresses"].ToString().ToUpper().Equals("TRUE"))
                    {
                        mAllOK = false;
                    }
                    break;
                case tValidate.OKToAdd:
                    // Go ahead and store it
                    break;
            }

            /* ---------------------------------------------------------------------------------------- */
            /* ------------------------------ Edits to Required fields ------------------------------- */
            /* ---------------------------------------------------------------------------------------- */
            if (mAllOK)
            {
                // The site last name, street number, street, city, state and zip must all be
                // non-empty. The first name is not checked because business accounts hide it.
                if (txtLastName.Text.Equals("") || txtStrNum.Text.Equals("") | txtStreet.Text.Equals("") ||
                                                   txtCity.Text.Equals("") || txtState.Text.Equals("") || txtZip.Text.Equals("")
                    )
                {
                    mAllOK = false;
                }
            }

            if (mAllOK)
            {
                // The responsible party's address block has the same required set as the site.
                if (txtRPLastName.Text.Equals("") || txtRPStrNum.Text.Equals("") || txtRPStreet.Text.Equals("") ||
                                                    txtRPCity.Text.Equals("") || txtRPState.Text.Equals("") || txtRPZip.Text.Equals(""))
                {
                    mAllOK = false;
                }
            }


            if (mAllOK && ConfigurationManager.AppSettings["ForceEmailOnRegistration"].ToString().ToUpper().Equals("TRUE"))
            {
                // When email is forced, both the site and responsible party emails must be filled.
                if (txtEmail.Text.Equals("") || txtRPEmail.Text.Equals(""))
                {
                    mAllOK = false;
                }
            }

            if (mAllOK && ConfigurationManager.AppSettings["ForceMainPhone"].ToString().ToUpper().Equals("TRUE"))
            {
                if (txtPhone1.Text.Equals(""))
                {
                    mAllOK = false;
                }
            }

            if (mAllOK && ConfigurationManager.AppSettings["ForceContact1"].ToString().ToUpper().Equals("TRUE"))
            {
                // A forced contact needs both a last name and a first phone.
                if (txtC1LastName.Text.Equals("") || txtC1Phone1.Text.Equals(""))
                {
                    mAllOK = false;
                }
            }
            
            if (mAllOK && ConfigurationManager.AppSettings["ForceContact2"].ToString().ToUpper().Equals("TRUE"))
            {
                if (txtC2LastName.Text.Equals("") || txtC2Phone1.Text.Equals(""))
                {
                    mAllOK = false;
                }
            }
        }
        catch
        {
            // Do nothing
        }

        // An exception part-way through returns whatever had been decided up to that point, so a
        // check that was not reached cannot block Submit.
        return mAllOK;
    }
}
