// Stands in for LdapForNet: the requests that the directory library sends and what comes back.
using System.Collections.Generic;
using System.Linq;
using static LdapForNet.Native.Native;
using Protocols = System.DirectoryServices.Protocols;

namespace LdapForNet
{
    public abstract class DirectoryRequest
    {
        public List<DirectoryControl> Controls { get; } = new List<DirectoryControl>();

        internal abstract Protocols.DirectoryRequest ToProtocolsRequest();
    }

    public class DirectoryResponse
    {
        public ResultCode ResultCode { get; set; }
    }

    public class SearchResponse : DirectoryResponse
    {
        public List<DirectoryEntry> Entries { get; } = new List<DirectoryEntry>();
    }

    public abstract class DirectoryControl
    {
    }

    /// <summary>
    /// Asks for the results in pages of the given size; the connection reads every page.
    /// </summary>
    public class PageResultRequestControl : DirectoryControl
    {
        public int PageSize { get; }

        public PageResultRequestControl(int pageSize)
        {
            this.PageSize = pageSize;
        }
    }

    public class SearchRequest : DirectoryRequest
    {
        private readonly string _dn;
        private readonly string _filter;
        private readonly LdapSearchScope _scope;

        public SearchRequest(string dn, string filter, LdapSearchScope scope)
        {
            this._dn = dn;
            this._filter = filter;
            this._scope = scope;
        }

        internal string[] Attributes { get; set; }

        internal override Protocols.DirectoryRequest ToProtocolsRequest()
        {
            return new Protocols.SearchRequest(this._dn ?? string.Empty, this._filter, (Protocols.SearchScope)this._scope, this.Attributes);
        }
    }

    /// <summary>
    /// Adds the entry with its attributes. The values go to the server as a null-ended list, so a
    /// null value ends an attribute's values there, and the server refuses an attribute left with
    /// none.
    /// </summary>
    public class AddRequest : DirectoryRequest
    {
        private readonly LdapEntry _entry;

        public AddRequest(LdapEntry entry)
        {
            this._entry = entry;
        }

        internal override Protocols.DirectoryRequest ToProtocolsRequest()
        {
            var attributes = this._entry.Attributes
                .Select(_ => new Protocols.DirectoryAttribute(_.Key, _.Value.TakeWhile(value => value != null).ToArray<object>()));
            return new Protocols.AddRequest(this._entry.Dn, attributes.ToArray());
        }
    }

    public class ModifyRequest : DirectoryRequest
    {
        private readonly string _dn;
        private readonly DirectoryModificationAttribute[] _attributes;

        public ModifyRequest(string dn, params DirectoryModificationAttribute[] attributes)
        {
            this._dn = dn;
            this._attributes = attributes;
        }

        internal override Protocols.DirectoryRequest ToProtocolsRequest()
        {
            var modifications = this._attributes.Select(_ =>
            {
                var modification = new Protocols.DirectoryAttributeModification
                {
                    Name = _.Name,
                    Operation = (Protocols.DirectoryAttributeOperation)_.LdapModOperation
                };
                _.Values.ForEach(value => modification.Add(value));
                return modification;
            });
            return new Protocols.ModifyRequest(this._dn, modifications.ToArray());
        }
    }
}
