// Stands in for LdapForNet: entries, their attributes and the credential of a bind.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static LdapForNet.Native.Native;

namespace LdapForNet
{
    public class LdapCredential
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Realm { get; set; }
    }

    /// <summary>
    /// An entry as the caller builds it for an add, or as a search gives it back. Attribute names
    /// are looked up without regard to case, as LDAP compares them.
    /// </summary>
    public class LdapEntry
    {
        public string Dn { get; set; }
        public Dictionary<string, List<string>> Attributes { get; set; }
        public DirectoryAttributes DirectoryAttributes { get; set; }
    }

    /// <summary>
    /// An entry of a search response, holding each value as the server sent it.
    /// </summary>
    public class DirectoryEntry
    {
        public string Dn { get; set; }
        public DirectoryAttributes Attributes { get; set; } = new DirectoryAttributes();

        public LdapEntry ToLdapEntry()
        {
            return new LdapEntry
            {
                Dn = this.Dn,
                Attributes = this.Attributes.ToDictionary(_ => _.Name, _ => _.GetValues<string>().ToList(), StringComparer.OrdinalIgnoreCase),
                DirectoryAttributes = this.Attributes
            };
        }
    }

    /// <summary>
    /// The attributes of one entry; the indexer gives null for an attribute the entry lacks.
    /// </summary>
    public class DirectoryAttributes : List<DirectoryAttribute>
    {
        public bool Contains(string name)
        {
            return this[name] != null;
        }

        public DirectoryAttribute this[string name]
        {
            get { return this.FirstOrDefault(_ => string.Equals(_.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    /// <summary>
    /// One attribute and its values, kept as bytes and read as text (UTF-8) or as bytes.
    /// </summary>
    public class DirectoryAttribute
    {
        internal List<byte[]> Values { get; } = new List<byte[]>();

        public string Name { get; set; }

        public T GetValue<T>() where T : class
        {
            return this.GetValues<T>().FirstOrDefault();
        }

        public IEnumerable<T> GetValues<T>() where T : class
        {
            if (typeof(T) == typeof(byte[]))
            {
                return this.Values.Cast<T>();
            }
            return this.Values.Select(_ => (T)(object)Encoding.UTF8.GetString(_));
        }

        public void Add(string value)
        {
            this.Values.Add(Encoding.UTF8.GetBytes(value));
        }

        public void Add(byte[] value)
        {
            this.Values.Add(value);
        }
    }

    public class DirectoryModificationAttribute : DirectoryAttribute
    {
        public LdapModOperation LdapModOperation { get; set; }
    }
}
