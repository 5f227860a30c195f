/*
 * Holds the decoded fields of one license: validity, trial flag, quote, start date, days left,
 * sequence number and installation ID. Internal fields let assembly code fill an instance
 * directly, as the license page does before generating a trial license. Other code reads the
 * values only through the getters.
 */
using System;
using System.Security.Cryptography;
using CT = Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.License
{
    public class LicenseInfo
    {
        internal string _installationID;
        internal int _quote = 0;
        internal bool _valid = false;
        /// <summary>
        /// The default start date is the moment of construction, so an instance whose start date is
        /// never set looks current.
        /// </summary>
        internal DateTime _startDate = DateTime.Now;
        internal bool _trial = false;
        internal int _daysLeft = 0;
        internal int _number = 0;

        internal LicenseInfo() { }

        public bool Valid
        {
            get { return _valid; }
        }
        public int Quote
        {
            get { return _quote; }
        }
        public bool Trial
        {
            get { return _trial; }
        }
        public int DaysLeft
        {
            get { return _daysLeft; }
        }
        public DateTime StartDate
        {
            get { return _startDate; }
        }
        public int Number
        {
            get { return _number; }
        }
        public string InstallationID
        {
            get { return _installationID; }
        }
    }
}
