using System;
using System.Collections;

namespace Belronor.WiFiOwl.Config
{
    /// <summary>
    /// This exception is for situations when data stored in database isn't enough to the generation of a report 
    /// </summary>
    /// <remarks>
    /// Notice that this exception has AdditionalInfo property. This property is for storing additional information which 
    /// help to identify the problem. 
    /// </remarks>
    public class NotEnoughDataException : ApplicationException
    {
        /// <summary>
        /// Stays null unless the constructor is given a table; it is stored by reference, not
        /// copied.
        /// </summary>
        private Hashtable m_additionalInfo = null;

        /// <summary>
				/// Initialize a new instance of the NotEnoughReportDataException.
				/// </summary>
        /// <param name="additionalInfo">The Hashtable with additional information</param>
        public NotEnoughDataException(Hashtable additionalInfo)
            : base("Not enough data collected to generate accurate report for this time interval")
        {
            // Null is accepted, so callers reading AdditionalInfo have to allow for it.
            m_additionalInfo = additionalInfo;
        }


				/// <summary>
				/// Hashtable with additional information
				/// </summary>
				public Hashtable AdditionalInfo
        {
            get { return m_additionalInfo; }
        }
    }
}
