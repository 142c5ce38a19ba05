/*
 * Wraps an LDAP failure as an exception that carries the result code and a readable text in
 * ExceptionMessage. Both constructors take that text from GetDescription, which prefers the result
 * code's display name and falls back to the supplied message. Only the constructor that takes the
 * library's LdapException stores it; the other leaves that property null.
 */
using SelveVik.Extensions;
using LdapForNet;
using LdapForNet.Native;
using System;

namespace SelveVik.ActiveDirectory.Exceptions
{
    public class DirectoryException : Exception
    {
        public string ExceptionMessage { get; private set; }
        public Native.ResultCode? ResultCode { get; private set; }
        public LdapException LdapException { get; private set; }

        public DirectoryException(Native.ResultCode? resultCode, string msg = null)
        {
            ExceptionMessage = GetDescription(resultCode, msg);
            ResultCode = resultCode;
        }

        public DirectoryException(LdapException ex)
        {
            LdapException = ex;
            ResultCode = ex.ResultCode;
            ExceptionMessage = GetDescription(ex.ResultCode, ex.Message);
        }

        /// <summary>
        /// If GetDisplayName yields null or empty, msg is returned as given, so with the first
        /// constructor and no msg the text can be null.
        /// </summary>
        private string GetDescription(Native.ResultCode? resultCode, string msg)
        {
            var desc = resultCode.GetDisplayName();
            if (string.IsNullOrEmpty(desc))
            {
                return msg;
            }
            return desc;
        }
    }
}
