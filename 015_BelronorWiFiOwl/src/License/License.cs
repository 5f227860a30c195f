/*
 * Reads and produces license keys, where a key is an XML document whose root holds a license
 * element with an encrypted data attribute. One lazily created instance serves callers, and each
 * method locks on it so only one runs at a time. Decryption and key generation go to InstallTools;
 * decryptLicense then reads the decrypted XML attributes into a LicenseInfo and decides whether it
 * is valid.
 */
using System;
using System.Xml;

using Belronor.WiFiOwl.InstallTools;

namespace Belronor.WiFiOwl.License
{
    /// <summary>
    ///  Cretates, reads and handles WiFi* licenses
    /// </summary>
    class License
    {
        #region Singleton pattern implementation

        /// <summary>
        /// Private constructor to enforce singleton pattern
        /// </summary>
        private License()
        {
        }

        /// <summary>
        /// Instance of License class
        /// </summary>
        private static License _instance = null;

        /// <summary>
        /// Returns instance of License class
        /// </summary>
        public static License Instance
        {
            get
            {
                // Created on first access; later calls return the same object.
                if (_instance == null)
                {
                    _instance = new License();
                }

                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// Parses license key
        /// </summary>
        /// <param name="license">License key</param>
        /// <returns>Decrypted license info</returns>
        public string decryptLicenseText(string license)
        {
            // Stays null when the license element or its data attribute is missing, or when
            // parsing or decryption throws, since the catch below swallows every exception.
            string licenseInfo = null;

            lock (this)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(license);

                    // Only a direct child of the root named license is examined, so a license
                    // element nested deeper gives no result.
                    XmlNode licenseNode = doc.DocumentElement.SelectSingleNode("license");
                    if (licenseNode != null && licenseNode.Attributes["data"] != null)
                    {
                        licenseInfo = InstallTools.InstallTools.decrypt(licenseNode.Attributes["data"].Value);
                    }
                }
                catch
                {
                }

                return licenseInfo;
            }
        }

        /// <summary>
        /// Parses WiFi* license key
        /// </summary>
        /// <param name="license">License key</param>
        /// <param name="startDate">Product start date</param>
        /// <returns>Decrypted license info object</returns>
        public LicenseInfo decryptLicense(string license, DateTime startDate)
        {
            // Returned as created on any failure, so callers get an object rather than an
            // exception and must check its validity.
            LicenseInfo licenseInfoObj = new LicenseInfo();

            lock (this)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(license);

                    XmlNode licenseNode = doc.DocumentElement.SelectSingleNode("license");
                    if (licenseNode != null && licenseNode.Attributes["data"] != null)
                    {
                        // startDate goes to InstallTools with the encrypted data; a null result
                        // leaves the object unfilled.
                        string licenseInfo = InstallTools.InstallTools.getLicenseInfo(licenseNode.Attributes["data"].Value, startDate);

                        if (licenseInfo != null)
                        {
                            doc = new XmlDocument();
                            doc.LoadXml(licenseInfo);

                            // Each attribute must exist and parse; otherwise the exception skips
                            // the remaining fields and the validity check.
                            licenseInfoObj._trial = Boolean.Parse(doc.DocumentElement.Attributes["trial"].Value);
                            licenseInfoObj._startDate = DateTime.Parse(doc.DocumentElement.Attributes["startDate"].Value);
                            licenseInfoObj._quote = Int32.Parse(doc.DocumentElement.Attributes["quote"].Value);
                            licenseInfoObj._number = Int32.Parse(doc.DocumentElement.Attributes["number"].Value);
                            licenseInfoObj._installationID = doc.DocumentElement.Attributes["installationID"].Value;

                            // A trial key is valid only with Quote 3 or -1, a full key only with
                            // Quote above 3. For example, Quote 5 marks a full key valid but
                            // leaves a trial key invalid.
                            if ((licenseInfoObj.Trial && (licenseInfoObj.Quote == 3 || licenseInfoObj.Quote == -1)) ||
                                (!licenseInfoObj.Trial && licenseInfoObj.Quote > 3))
                            {
                                licenseInfoObj._valid = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    String msg = ex.Message;
                }

                return licenseInfoObj;
            }
        }

        /// <summary>
        /// Generates WiFi* license key
        /// </summary>
        /// <param name="linfo">Object containing license info</param>
        /// <returns>License key</returns>
        public string generateLicense(LicenseInfo linfo)
        {
            lock (this)
            {
                // Fields pass straight through; no validity check is made here.
                return InstallTools.InstallTools.generateLicense(linfo.Trial, linfo.Number, linfo.Quote, linfo.StartDate, linfo.InstallationID);
            }
        }

    }
}
