/*
 * Exception that carries the rejected instance id. ThroughputBaseVariable.calculate catches it to
 * skip interfaces that fail the type check.
 */
using System;

namespace Belronor.WiFiOwl.ClassesMethods
{
    public class IncorrectIdException : System.ApplicationException
    {
        int m_id;

        public IncorrectIdException(int id) : base(String.Format("An error occured while retrieving a variable: Incorrect id=\"{0}\" is passed into.", id))
        {
            m_id = id;
        }

        internal int Id { get { return m_id; } }

    }
}
