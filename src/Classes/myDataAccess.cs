/*
 * Runs every SQL statement of the registration pages against one connection string. Each public
 * method builds its statement by joining strings, with text values passed through quote, and
 * either runs it through UpdateRecord or reads a value back through myDataReader, which
 * getOneField and getXXFields wrap. Inserts and updates that end in RETURNING (the next account
 * number, the new action id) go through getOneField, so they also hand back one value. Nothing is
 * kept open between calls, and a reader keeps its connection until it is closed. getPassword needs
 * the license row that addLicenseRecordFull writes, and updateActionItemizedStatement takes the id
 * that addActionRecord returns.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Security.Cryptography;

/// <summary>
/// Data access for the online registration pages - every call opens its own connection
/// </summary>
public class myDataAccess
{
    public enum NumChoices {
        AR = 0
    }

    private string mConnectionString = "";

    public myDataAccess(string mConnection)
    {
        mConnectionString = mConnection;
    }

    /// <summary>
    /// The connection closes when the reader is closed
    /// </summary>
    public OleDbDataReader myDataReader(string mSQL)
    {
        OleDbConnection oConn = new OleDbConnection(mConnectionString);
        oConn.Open();

        OleDbCommand oCmd = new OleDbCommand(mSQL, oConn);

        // INSERT and UPDATE statements with RETURNING also go through here, and the rows they
        // return are read like a SELECT's.
        return oCmd.ExecuteReader(CommandBehavior.CloseConnection);
    }

    public OleDbDataAdapter myDataAdapter(string mSQL)
    {
        // The connection is left closed here, because a data adapter's Fill opens a closed
        // connection and closes it again afterwards.
        return new OleDbDataAdapter(mSQL, new OleDbConnection(mConnectionString));
    }

    public void UpdateRecord(string mSQL)
    {
        // Both using blocks dispose the command and the connection even when ExecuteNonQuery
        // throws, and the exception still reaches the caller.
        using (OleDbConnection oConn = new OleDbConnection(mConnectionString))
        {
            oConn.Open();

            using (OleDbCommand oCmd = new OleDbCommand(mSQL, oConn))
            {
                oCmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// First column of the first row - when there is no row "" or, for a number, "0"
    /// </summary>
    public string getOneField(string mSQL, bool bNumeric)
    {
        // The default stays in place both when there is no row and when the first value is DBNull.
        string mRetVal = bNumeric ? "0" : "";

        OleDbDataReader mReader = myDataReader(mSQL);

        if (mReader.Read() && mReader[0] != DBNull.Value) mRetVal = mReader[0].ToString();

        mReader.Close();

        return mRetVal;
    }

    /// <summary>
    /// The first iCount columns of the first row - each "" when there is no row
    /// </summary>
    public string[] getXXFields(string mSQL, int iCount)
    {
        string[] retVals = new string[iCount];

        OleDbDataReader mReader = myDataReader(mSQL);

        // With a row, a DBNull value also becomes "" because DBNull's ToString is empty. An iCount
        // above the row's column count makes the indexer throw.
        bool mFound = mReader.Read();

        for (int i = 0; i < iCount; i++)
        {
            retVals[i] = mFound ? mReader[i].ToString() : "";
        }

        mReader.Close();

        return retVals;
    }

    /// <summary>
    /// Takes the next account number of the agency - the counter is raised in the same statement
    /// </summary>
    public string getNextARACNum(NumChoices mChoice, string mAgency)
    {
        // mChoice.ToString() yields the member name, so AR builds the column LastARNum.
        string mCol = "Last" + mChoice.ToString() + "Num";

        // The counter is raised and read back in one statement, so the number handed out is the
        // raised value: a LastARNum of 41 becomes 42 and "42" is returned. If no LU2_DEFAULT row
        // matches the agency, or the counter is NULL (NULL + 1 stays NULL), the result is "".
        return getOneField("UPDATE LU2_DEFAULT Set " + mCol + " = " + mCol + " + 1 WHERE Agency = " + quote(mAgency) + " RETURNING " + mCol, false);
    }

    /// <summary>
    /// Phone numbers with 10 digits are stored as (999) 999-9999 - anything else as typed
    /// </summary>
    public string fixPhone(string mPhone)
    {
        // For example, "555 123 4567" has 10 digits and becomes "(555) 123-4567", while
        // "1-555-123-4567" has 11 and comes back trimmed as typed. A null mPhone throws in the
        // loop.
        string mDigits = "";

        foreach (char mC in mPhone)
        {
            if (char.IsDigit(mC)) mDigits += mC;
        }

        if (mDigits.Length != 10) return mPhone.Trim();

        return "(" + mDigits.Substring(0, 3) + ") " + mDigits.Substring(3, 3) + "-" + mDigits.Substring(6);
    }

    public string searchDate(string mDate)
    {
        // Gives a quoted yyyy-MM-dd literal for the SQL. The text is parsed with the current
        // culture, and a string that does not parse throws FormatException.
        return "'" + System.Convert.ToDateTime(mDate).ToString("yyyy-MM-dd") + "'";
    }

    /// <summary>
    /// The account's password - created and stored the first time it is asked for
    /// </summary>
    public string getPassword(string mAlarmNo, string mLicType, string mArg3)
    {
        // An empty result means either that no password is stored or that no row has this AlarmNo,
        // and both cases take the generate branch.
        string mPass = getOneField("SELECT Password FROM ALARM_LICENSES WHERE AlarmNo = " + quote(mAlarmNo), false);

        if (mPass.Equals(""))
        {
            // This alphabet has 56 characters, leaving out I, O, l, o, 0 and 1.
            string mChars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789";
            byte[] mBytes = new byte[32];

            using (RandomNumberGenerator oRnd = RandomNumberGenerator.Create())
            {
                oRnd.GetBytes(mBytes);
            }

            // Each of the 8 characters uses its own 4 of the 32 bytes, read as a UInt32 at offset
            // i*4 and taken modulo 56. A value of 1000 gives 1000 % 56 = 48, the first digit, '2'.
            for (int i = 0; i < 8; i++)
            {
                mPass += mChars[(int)(BitConverter.ToUInt32(mBytes, i * 4) % mChars.Length)];
            }

            // The password is kept only if a license row with this AlarmNo already exists, so this
            // method runs after addLicenseRecordFull. Otherwise the UPDATE changes nothing and the
            // returned password is not stored.
            UpdateRecord("UPDATE ALARM_LICENSES Set Password = " + quote(mPass) + " WHERE AlarmNo = " + quote(mAlarmNo));
        }

        return mPass;
    }

    private string quote(string mValue)
    {
        // Doubling single quotes keeps a value inside its literal, so O'Neil becomes 'O''Neil'. A
        // null value throws.
        return "'" + mValue.Replace("'", "''") + "'";
    }

    public void addLicenseRecordFull(string mAgency, string mAlarmNo, string mLastName, string mFirstName, string mArg5,
        string mStrNum, string mArg7, string mFullStreet, string mArg9, string mArg10,
        string mSuite, string mCity, string mState, string mZip, string mPhone1, string mPhone2,
        string mCurrentStatus, string mLocationType, string mMonitoredBy, string mSoldBy, string mServicedBy, string mInstalledBy,
        string mEmail, string mDate24, string mArg25, string mDate26, string mArg27, string mComments,
        string mArg29, string mArg30, string mArg31, string mArg32, string mArg33, string mArg34, string mArg35, string mArg36, string mArg37,
        int mArg38, int mArg39, int mArg40, int mArg41, int mArg42, int mArg43, string mArg44,
        string mPhoneLabels, string mArg46, string mArg47, string mArg48, string mArg49, string mArg50, string mArg51, string mArg52, string mArg53, int mArg54)
    {
        // Writes only the twenty listed columns, each as a quoted text literal exactly as passed.
        // No formatting such as fixPhone is applied here.
        UpdateRecord("INSERT INTO ALARM_LICENSES (Agency, AlarmNo, LastName, FirstName, StrNum, FullStreet, Suite, City, State, Zip, " +
            "Phone1, Phone2, CurrentStatus, LocationType, MonitoredBy, SoldBy, ServicedBy, InstalledBy, Email, Comments) VALUES (" +
            quote(mAgency) + ", " + quote(mAlarmNo) + ", " + quote(mLastName) + ", " + quote(mFirstName) + ", " + quote(mStrNum) + ", " + quote(mFullStreet) + ", " +
            quote(mSuite) + ", " + quote(mCity) + ", " + quote(mState) + ", " + quote(mZip) + ", " + quote(mPhone1) + ", " + quote(mPhone2) + ", " +
            quote(mCurrentStatus) + ", " + quote(mLocationType) + ", " + quote(mMonitoredBy) + ", " + quote(mSoldBy) + ", " + quote(mServicedBy) + ", " +
            quote(mInstalledBy) + ", " + quote(mEmail) + ", " + quote(mComments) + ")");
    }

    public void addRelatedNameRecord(string mAgency, string mAlarmNo, string mPersonType, string mLicType,
        string mLastName, string mFirstName, string mArg7, string mStrNum, string mArg9, string mFullStreet, string mArg11, string mArg12,
        string mSuite, string mCity, string mState, string mZip, string mPhone1, string mPhone2, string mPhone3, string mPhone4,
        int mArg21, string mPhoneLabels, string mEmail,
        string mArg24, string mArg25, string mArg26, string mArg27, string mArg28, string mArg29, string mArg30, string mArg31, string mArg32,
        int mArg33, string mArg34, string mArg35, string mArg36, string mArg37, string mArg38)
    {
        // Writes the seventeen listed columns as quoted text. Later queries tell the rows apart by
        // PersonType.
        UpdateRecord("INSERT INTO ALARM_RELATED_NAMES (Agency, AlarmNo, PersonType, LicType, LastName, FirstName, StrNum, FullStreet, " +
            "Suite, City, State, Zip, Phone1, Phone2, Phone3, Phone4, Email) VALUES (" +
            quote(mAgency) + ", " + quote(mAlarmNo) + ", " + quote(mPersonType) + ", " + quote(mLicType) + ", " + quote(mLastName) + ", " + quote(mFirstName) + ", " +
            quote(mStrNum) + ", " + quote(mFullStreet) + ", " + quote(mSuite) + ", " + quote(mCity) + ", " + quote(mState) + ", " + quote(mZip) + ", " +
            quote(mPhone1) + ", " + quote(mPhone2) + ", " + quote(mPhone3) + ", " + quote(mPhone4) + ", " + quote(mEmail) + ")");
    }

    /// <summary>
    /// Returns the new action's id
    /// </summary>
    public string addActionRecord(string mAgency, string mAlarmNo, string mLicType, string mStatusCode,
        string mAmount, string mArg6, string mArg7, string mArg8, bool mArg9, string mArg10, string mArg11, int mArg12, int mArg13, int mArg14,
        string mArg15, string mArg16, int mArg17, string mArg18, string mDescription, string mArg20, string mArg21, int mArg22, int mArg23, int mArg24)
    {
        // RETURNING AutoCount1 makes the insert yield the generated key through getOneField, as
        // text, or "" if nothing comes back. mAmount is sent as a quoted literal.
        return getOneField("INSERT INTO ALARM_ACTIONS (Agency, AlarmNo, LicType, StatusCode, Amount, Description) VALUES (" +
            quote(mAgency) + ", " + quote(mAlarmNo) + ", " + quote(mLicType) + ", " + quote(mStatusCode) + ", " + quote(mAmount) + ", " + quote(mDescription) +
            ") RETURNING AutoCount1", false);
    }

    public void updateActionItemizedStatement(string mActID, string mStatement)
    {
        // mActID goes in unquoted, so it must be a bare number such as the one addActionRecord
        // returns.
        UpdateRecord("UPDATE ALARM_ACTIONS Set ItemizedStatement = " + quote(mStatement) + " WHERE AutoCount1 = " + mActID);
    }

    public void addNotesRecord(string mAgency, string mAlarmNo, string mArg3, string mReminderDate, string mLetterType,
        string mDate6, string mNotes, bool mArg8)
    {
        // The reminder date goes through searchDate first, so a date that does not parse throws
        // before any insert is sent.
        UpdateRecord("INSERT INTO ALARM_NOTES (Agency, AlarmNo, reminderDate, LetterType, Notes) VALUES (" +
            quote(mAgency) + ", " + quote(mAlarmNo) + ", " + searchDate(mReminderDate) + ", " + quote(mLetterType) + ", " + quote(mNotes) + ")");
    }

    /// <summary>
    /// The added notes follow the old ones
    /// </summary>
    public void updateNotesRecord(string mID, string mOldNotes, string mAddedNotes, string mReminderDate, string mAlarmNo)
    {
        // The two note strings are joined with nothing between them ("A" + "B" gives "AB"), so any
        // separator must already be in one of them. mID goes in unquoted, like mActID above.
        UpdateRecord("UPDATE ALARM_NOTES Set Notes = " + quote(mOldNotes + mAddedNotes) + ", reminderDate = " + searchDate(mReminderDate) +
            ", AlarmNo = " + quote(mAlarmNo) + " WHERE AutoCount1 = " + mID);
    }
}
