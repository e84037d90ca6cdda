/*
 * Exception for APDU errors; both constructors prefix the message with a fixed label.
 */
using System;

namespace UIShell.ALService
{
    public class APDUException : Exception
    {
        public APDUException() : base("APDU Error")
        {
        }
        public APDUException(string pMessage) : base("APDU Exception: " + pMessage)
        {
        }
    }
}
