/*
 * Exception carrying an ADErrorCodes value; its settable Message hides the base Exception.Message.
 */
using System;

namespace SelveVik.ActiveDirectory.Exceptions
{
    public class HubADException : Exception
    {
        public ADErrorCodes ErrorCode { get; set; }

        public new string Message { get; set; }
    }
}
