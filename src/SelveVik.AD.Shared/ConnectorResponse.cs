/*
 * ConnectorResponse carries a reply's data, identified by a RequestId, plus error details when
 * HasError is set.
 */
using System;


namespace SelveVik.AD.Shared
{
    public class ConnectorResponse
    {
        public Guid RequestId { get; set; }
        public string Data { get; set; }
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Starts at 1111111 unless the sender assigns a code.
        /// </summary>
        public int ErrorCode { get; set; } = 1111111;
    }
}
