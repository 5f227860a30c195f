/*
 * Application exception whose message puts "Composite values error: " in front of the given text.
 */
using System;

namespace Belronor.WiFiOwl.ClassesMethods
{
    // ClassesMethodsException
    public class ClassesMethodsException : System.ApplicationException
    {
        public ClassesMethodsException(string ex) : base(String.Format("Composite values error: {0}", ex))
        {
        }
    }
}
