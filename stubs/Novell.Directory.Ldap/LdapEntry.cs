// Entries and attributes of the LDAP client stand-in (see LdapConnection.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Novell.Directory.Ldap
{
    /// <summary>
    /// Holds only an attribute set, because Search drops each entry's name, so an entry here has no
    /// DN, unlike the library's LdapEntry, which carries the DN it was found under.
    /// </summary>
    public class LdapEntry
    {
        readonly LdapAttributeSet attributes;

        public LdapEntry(LdapAttributeSet attributes)
        {
            this.attributes = attributes;
        }

        public LdapAttributeSet GetAttributeSet() => attributes;
    }

    /// <summary>The attributes of one entry by name; names are compared ignoring case.</summary>
    public class LdapAttributeSet : Dictionary<string, LdapAttribute>
    {
        public LdapAttributeSet() : base(StringComparer.OrdinalIgnoreCase) { }

        public void Add(LdapAttribute attribute) => this[attribute.Name] = attribute;

        /// <summary>Null when the entry has no such attribute.</summary>
        public LdapAttribute GetAttribute(string name) => TryGetValue(name, out var attribute) ? attribute : null;
    }

    public class LdapAttribute
    {
        internal readonly List<byte[]> ByteValues;

        public LdapAttribute(string name, string value) : this(name, new List<byte[]> { Encoding.UTF8.GetBytes(value) }) { }

        internal LdapAttribute(string name, List<byte[]> values)
        {
            Name = name;
            ByteValues = values;
        }

        public string Name { get; }

        public string StringValue => ByteValues.Count == 0 ? null : Encoding.UTF8.GetString(ByteValues[0]);

        public string[] StringValueArray => ByteValues.Select(v => Encoding.UTF8.GetString(v)).ToArray();

        public byte[] ByteValue => ByteValues.Count == 0 ? null : ByteValues[0];
    }

    public class LdapModification
    {
        public const int Replace = 2;

        public LdapModification(int op, LdapAttribute attr)
        {
            Op = op;
            Attribute = attr;
        }

        public int Op { get; }

        public LdapAttribute Attribute { get; }
    }
}
