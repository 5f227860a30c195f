/*
 * Declares a parse error that records the position where parsing stopped, and the empty
 * constructor of the partial Checker class.
 */
namespace Belronor.WiFiOwl.Alerts
{
    using System;

    #region Exceptions
    public class ParseException : System.ApplicationException
    {
        private int m_stoppos;
        public ParseException(string message, int stoppos)
            : base(message)
        {
            m_stoppos = stoppos;
        }
        /// <summary>
        /// Read-only; returns the position passed to the constructor.
        /// </summary>
        public int StopPosition { get { return m_stoppos; } }

    }
    #endregion

    public partial class Checker
    {
        public Checker()
        {
        }

    }   // class Checker

}   // namespace
