// Search filters from their string form (RFC 4515) to BER (RFC 4511 section 4.5.1).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Novell.Directory.Ldap
{
    internal class FilterEncoder
    {
        readonly string text;
        int pos;

        FilterEncoder(string text) { this.text = text.Trim(); }

        public static void Encode(BerWriter writer, string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                filter = "(objectClass=*)";
            }
            var encoder = new FilterEncoder(filter);
            if (!encoder.text.StartsWith("("))
            {
                encoder = new FilterEncoder("(" + encoder.text + ")");
            }
            encoder.Filter(writer);
            if (encoder.pos != encoder.text.Length)
            {
                throw encoder.Error("unexpected text after the filter");
            }
        }

        LdapException Error(string what) =>
            new LdapException("Bad search filter: " + what + " at " + pos + " in " + text, LdapException.FilterError, null);

        void Expect(char c)
        {
            if (pos >= text.Length || text[pos] != c)
            {
                throw Error("'" + c + "' expected");
            }
            pos++;
        }

        void Filter(BerWriter writer)
        {
            Expect('(');
            if (pos >= text.Length)
            {
                throw Error("filter expected");
            }
            switch (text[pos])
            {
                case '&':
                    pos++;
                    writer.Sequence(0xA0, FilterList);
                    break;
                case '|':
                    pos++;
                    writer.Sequence(0xA1, FilterList);
                    break;
                case '!':
                    pos++;
                    writer.Sequence(0xA2, Filter);
                    break;
                default:
                    Item(writer);
                    break;
            }
            Expect(')');
        }

        void FilterList(BerWriter writer)
        {
            if (pos >= text.Length || text[pos] != '(')
            {
                throw Error("'(' expected");
            }
            while (pos < text.Length && text[pos] == '(')
            {
                Filter(writer);
            }
        }

        void Item(BerWriter writer)
        {
            int start = pos;
            while (pos < text.Length && "=~<>()".IndexOf(text[pos]) < 0)
            {
                pos++;
            }
            string left = text.Substring(start, pos - start);
            if (left.Length == 0 || pos >= text.Length)
            {
                throw Error("attribute description expected");
            }
            char op = text[pos];
            if (op == '(' || op == ')')
            {
                throw Error("comparison expected");
            }
            pos++;
            if (op != '=')
            {
                Expect('=');
            }
            int valueStart = pos;
            while (pos < text.Length && text[pos] != ')')
            {
                if (text[pos] == '(')
                {
                    throw Error("unescaped '('");
                }
                pos++;
            }
            string value = text.Substring(valueStart, pos - valueStart);

            if (op == '=' && left.Contains(":"))
            {
                Extensible(writer, left, value);
            }
            else if (op == '~')
            {
                Assertion(writer, 0xA8, left, value);
            }
            else if (op == '>')
            {
                Assertion(writer, 0xA5, left, value);
            }
            else if (op == '<')
            {
                Assertion(writer, 0xA6, left, value);
            }
            else if (value == "*")
            {
                Attribute(left);
                writer.String(0x87, left);
            }
            else if (value.Contains("*"))
            {
                Attribute(left);
                var parts = value.Split('*');
                writer.Sequence(0xA4, s => s.String(left).Sequence(0x30, seq =>
                {
                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (parts[i].Length == 0)
                        {
                            continue;
                        }
                        int tag = i == 0 ? 0x80 : i == parts.Length - 1 ? 0x82 : 0x81;
                        seq.Raw(tag, Unescape(parts[i]));
                    }
                }));
            }
            else
            {
                Assertion(writer, 0xA3, left, value);
            }
        }

        void Assertion(BerWriter writer, int tag, string attribute, string value)
        {
            Attribute(attribute);
            if (value.Contains("*"))
            {
                throw Error("'*' not allowed here");
            }
            writer.Sequence(tag, s => s.String(attribute).Raw(0x04, Unescape(value)));
        }

        // attr[:dn][:rule]:=value or [:dn]:rule:=value
        void Extensible(BerWriter writer, string left, string value)
        {
            if (!left.EndsWith(":"))
            {
                throw Error("':=' expected");
            }
            var parts = left.Substring(0, left.Length - 1).Split(':');
            string type = parts[0];
            string rule = null;
            bool dn = false;
            for (int i = 1; i < parts.Length; i++)
            {
                if (parts[i].Equals("dn", StringComparison.OrdinalIgnoreCase))
                {
                    dn = true;
                }
                else if (parts[i].Length > 0 && rule == null)
                {
                    rule = parts[i];
                }
                else
                {
                    throw Error("bad extensible match");
                }
            }
            if (type.Length == 0 && rule == null)
            {
                throw Error("extensible match needs an attribute or a rule");
            }
            if (type.Length > 0)
            {
                Attribute(type);
            }
            writer.Sequence(0xA9, s =>
            {
                if (rule != null) s.String(0x81, rule);
                if (type.Length > 0) s.String(0x82, type);
                s.Raw(0x83, Unescape(value));
                if (dn) s.Boolean(true, 0x84);
            });
        }

        void Attribute(string name)
        {
            foreach (char c in name)
            {
                if (!(char.IsLetterOrDigit(c) || c == '-' || c == '.' || c == ';'))
                {
                    throw Error("bad attribute description '" + name + "'");
                }
            }
        }

        byte[] Unescape(string value)
        {
            var bytes = new MemoryStream();
            int run = 0;
            for (int i = 0; i <= value.Length; i++)
            {
                if (i < value.Length && value[i] != '\\')
                {
                    continue;
                }
                var plain = Encoding.UTF8.GetBytes(value.Substring(run, i - run));
                bytes.Write(plain, 0, plain.Length);
                if (i < value.Length)
                {
                    if (!IsHex(value, i + 1) || !IsHex(value, i + 2))
                    {
                        throw Error("bad escape in '" + value + "'");
                    }
                    bytes.WriteByte(Convert.ToByte(value.Substring(i + 1, 2), 16));
                    i += 2;
                    run = i + 1;
                }
            }
            return bytes.ToArray();
        }

        static bool IsHex(string s, int i) => i < s.Length && Uri.IsHexDigit(s[i]);
    }
}
