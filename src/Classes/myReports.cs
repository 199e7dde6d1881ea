/*
 * Builds a one-page registration-form PDF for an alarm account. RegistrationForm loads a named
 * template from an XML file and reads the account's license row and its responsible-party row for
 * the given license type. It then draws the template title and one caption/value line for each
 * Field element. getFileName and getPDFPath build a file name and a path under a PDFs folder
 * beside the config file.
 */
using System;
using System.IO;
using System.Data.OleDb;
using System.Xml;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace myReportLocation
{
    /// <summary>
    /// Writes an account's registration form as a PDF from a template in RegFormTemplates.xml
    /// </summary>
    public class myReports
    {
        public string getFileName(string mAlarmNo)
        {
            return "RegForm_" + mAlarmNo;
        }

        /// <summary>
        /// PDFs/mFileName.pdf in the folder of web.config
        /// </summary>
        public string getPDFPath(string mWebConfig, string mFileName)
        {
            // For example, mWebConfig /app/web.config with mFileName RegForm_7 gives
            // /app/PDFs/RegForm_7.pdf.
            return Path.Combine(Path.GetDirectoryName(mWebConfig), "PDFs", mFileName + ".pdf");
        }

        /// <summary>
        /// Returns the file written, or "" when there is no template or no account
        /// </summary>
        public string RegistrationForm(string mAlarmNo, string mLicType, string mSaveFileName, string mConnection, string mXmlFile, string mTemplateName)
        {
            XmlDocument oXml = new XmlDocument();
            oXml.Load(mXmlFile);

            // Apostrophes are removed so the name cannot end the quoted XPath literal early.
            XmlNode oTemplate = oXml.SelectSingleNode("/RegFormTemplates/Template[@Name='" + mTemplateName.Replace("'", "") + "']");

            if (oTemplate == null) return "";

            myDataAccess mData = new myDataAccess(mConnection);

            // Doubling each apostrophe keeps the value inside the SQL string literal.
            OleDbDataReader mLicense = mData.myDataReader("SELECT * FROM ALARM_LICENSES WHERE AlarmNo = '" + mAlarmNo.Replace("'", "''") + "'");
            OleDbDataReader mRP = mData.myDataReader("SELECT * FROM ALARM_RELATED_NAMES WHERE PersonType = 'Responsible Party' AND LicType = '" +
                mLicType.Replace("'", "''") + "' AND AlarmNo = '" + mAlarmNo.Replace("'", "''") + "'");

            bool mHasRP = mRP.Read();

            // Without a license row nothing is drawn; both readers are closed before returning.
            if (!mLicense.Read())
            {
                mLicense.Close();
                mRP.Close();
                return "";
            }

            PdfDocument oDoc = new PdfDocument();
            XGraphics oGfx = XGraphics.FromPdfPage(oDoc.AddPage());

            XFont oTitleFont = new XFont("Arial", 16, XFontStyle.Bold);
            XFont oFont = new XFont("Arial", 11);

            // Y runs downward in points: the title is at 60, the first field at 100, and each
            // field is 20 lower, so the third field is at 140.
            double mY = 60;

            oGfx.DrawString(oTemplate.Attributes["Title"].Value, oTitleFont, XBrushes.Black, 50, mY);
            mY += 40;

            foreach (XmlNode oField in oTemplate.SelectNodes("Field"))
            {
                string mColumn = oField.Attributes["Column"].Value;
                string mValue = "";

                // A Source other than ResponsibleParty reads the license row. If there is no
                // responsible-party row, the value stays empty but the caption is still drawn.
                if (!oField.Attributes["Source"].Value.Equals("ResponsibleParty"))
                {
                    mValue = mLicense[mColumn].ToString();
                } else if (mHasRP) {
                    mValue = mRP[mColumn].ToString();
                }

                oGfx.DrawString(oField.Attributes["Caption"].Value + ":", oFont, XBrushes.Black, 50, mY);
                oGfx.DrawString(mValue, oFont, XBrushes.Black, 200, mY);
                mY += 20;
            }

            mLicense.Close();
            mRP.Close();

            oDoc.Save(mSaveFileName);

            return mSaveFileName;
        }
    }
}
