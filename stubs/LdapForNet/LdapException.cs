// Stands in for LdapForNet: the one exception through which every LDAP failure reaches the caller.
using System;
using Protocols = System.DirectoryServices.Protocols;

namespace LdapForNet
{
    public class LdapException : Exception
    {
        public Native.Native.ResultCode ResultCode { get; }

        public LdapException(string message, Native.Native.ResultCode resultCode) : base(message)
        {
            this.ResultCode = resultCode;
        }

        /// <summary>
        /// Carries the server's result code and its message, where it sent one, over from
        /// System.DirectoryServices.Protocols.
        /// </summary>
        internal static LdapException From(Exception exception)
        {
            switch (exception)
            {
                case Protocols.DirectoryOperationException e:
                    return new LdapException(Join(e.Message, e.Response?.ErrorMessage), (Native.Native.ResultCode)(e.Response?.ResultCode ?? 0));
                case Protocols.LdapException e:
                    return new LdapException(Join(e.Message, e.ServerErrorMessage), (Native.Native.ResultCode)e.ErrorCode);
                default:
                    return null;
            }
        }

        private static string Join(string message, string serverMessage)
        {
            return string.IsNullOrEmpty(serverMessage) ? message : $"{message} {serverMessage}";
        }
    }
}
