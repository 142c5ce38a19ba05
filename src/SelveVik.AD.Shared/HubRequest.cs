/*
 * HubRequest names an operation through RequestType and passes its parameters as string pairs in
 * Args.
 */
using System;
using System.Collections.Generic;

namespace SelveVik.AD.Shared
{
    public class HubRequest
    {
        public Guid RequestId { get; set; }
        public RequestType RequestType { get; set; }
        /// <summary>
        /// Starts empty, so callers can add entries without creating the dictionary first.
        /// </summary>
        public Dictionary<string,string> Args { get; set; } = new Dictionary<string, string>();
    }
}
