/*
 * Turns raw directory attribute values into display strings and looks up a computer entry over the
 * shared LDAP connection. SearchEntryAttributes builds an escaped filter, runs a subtree search
 * and sends each attribute value through one of the converters according to its configured name.
 * The converters each catch every exception and fall back to null or an empty string, so a bad
 * value becomes blank text rather than an error. All configuration names, formats and the epoch
 * are read from Configuration.ConfigurationValues at call time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Novell.Directory.Ldap;

namespace LdapHelpers
{
    internal class LdapValueConverter
    {
        public static string ExtractUserName(string login)
        {
            string userName = login;
            try
            {
                var parts = login.Split('@');
                if (parts.Length > 1)
                {
                    userName = parts[0];
                }
                else if (login.Contains("\\"))
                {
                    parts = login.Split('\\');
                    // With several backslashes only the second piece is taken, so "a\b\c" gives
                    // "b".
                    userName = parts[1];
                }
            }
            catch (Exception ex)
            {
            }

            return userName;
        }

        
        /// <summary>
        /// "##" is collapsed to "#" first, then every "#86" is removed by splitting on it and
        /// joining the pieces, so "a##86b" becomes "a#86b" and then "ab"; a null value yields an
        /// empty string.
        /// </summary>
        public static string CleanMultiValue(string value)
        {
            string result = string.Empty;
            try
            {
                value = value.Replace("##", "#");
                var parts = value.Split(new string[] { "#86" }, StringSplitOptions.None);
                if (parts != null && parts.Length > 0)
                {
                    foreach (var part in parts)
                    {
                        string cleaned = part.Replace("#86", "");
                        result = result + cleaned;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return result;
        }


        
        /// <summary>
        /// Null is returned whenever the attribute lookup or its StringValue access throws.
        /// </summary>
        public static string GetStringAttribute(LdapAttributeSet attributes, string attributeName)
        {
            try
            {
                return attributes.GetAttribute(attributeName).StringValue;
            }
            catch (Exception ex)
            {
            }

            return null;
        }

        
        /// <summary>
        /// Positive numbers give their shortest binary form, such as 512 giving "1000000000";
        /// negative numbers give the full 32-character two's complement form.
        /// </summary>
        public static string ToBinaryString(int number)
        {
            string binary = string.Empty;
            try
            {
                binary = Convert.ToString(number, 2);
            }
            catch (Exception ex)
            {
            }

            return binary;
        }

        
        /// <summary>
        /// Reads the character second from the right, which is the bit of value 2. 514 is
        /// "1000000010", which has a 1 there, so the result is false, and 512 gives true. Strings
        /// shorter than two characters throw inside the try and give false.
        /// </summary>
        public static bool IsAccountEnabled(string bits)
        {
            bool result = false;
            try
            {
                result = bits.Substring(bits.Length - 2, 1) == "1" ? false : true;
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        
        /// <summary>
        /// The value is read as a count of 100-nanosecond ticks added to the configured epoch.
        /// Empty or "0" gives an empty string, as do non-numeric text and tick counts that push the
        /// date out of DateTime's range.
        /// </summary>
        public static string FileTimeToString(string value)
        {
            string formatted = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(value) && value != "0")
                {
                    DateTime dateTime = Configuration.ConfigurationValues.GetFileTimeEpoch().AddTicks(long.Parse(value));
                    formatted = dateTime.ToString(Configuration.ConfigurationValues.GetDateTimeFormat());
                }
            }
            catch (Exception ex)
            {
            }

            return formatted;
        }

        
        public static string GeneralizedTimeToString(string value)
        {
            string formatted = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(value) && value != "0")
                {
                    // The value is parsed with the configured format under the es-ES culture and
                    // then reformatted; any mismatch gives an empty string.
                    formatted = DateTime.ParseExact(value, Configuration.ConfigurationValues.GetGeneralizedTimeFormat(), new CultureInfo("es-ES")).ToString(Configuration.ConfigurationValues.GetDateTimeFormat());
                }
            }
            catch (Exception ex)
            {
            }

            return formatted;
        }

        
        public static byte[] GetByteAttribute(LdapAttributeSet attributes, string attributeName)
        {
            try
            {
                return attributes.GetAttribute(attributeName).ByteValue;
            }
            catch (Exception ex)
            {
            }

            return null;
        }

        
        /// <summary>
        /// Reads the bits of value 4096 (13th from the right) and 8192 (14th from the right) of a
        /// binary string. 4096 gives "1000000000000", whose 13th character from the right is 1, so
        /// the result is "Account Enabled". Strings shorter than 13 characters throw and give an
        /// empty string.
        /// </summary>
        public static string ParseAccountStatus(string value)
        {
            string status = string.Empty;
            try
            {
                status = value.Substring(value.Length - 13, 1) == "1" ? "Account Enabled" : value.Substring(value.Length - 14, 1) == "1" ? "Account Disabled" : "";
            }
            catch (Exception ex)
            {
            }

            return status;
        }
        
        /// <summary>
        /// Renders a binary security identifier in its "S-1-..." text form; a null or malformed
        /// array gives an empty string.
        /// </summary>
        public static string SidToString(byte[] sidBytes)
        {
            string sid = string.Empty;
            try
            {
                sid = new System.Security.Principal.SecurityIdentifier(sidBytes, 0).ToString();
            }
            catch (Exception ex)
            {
            }

            return sid;
        }

        
        public static string FileTimeOrNever(string value)
        {
            string formatted = string.Empty;
            try
            {
                // The never-expires value is checked before any parsing, because otherwise it
                // would be read as a tick count like any other value.
                if (Configuration.ConfigurationValues.GetAccountNeverExpiresValue() == value)
                {
                    formatted = "None - Account never expires";
                    return formatted;
                }

                if (!string.IsNullOrEmpty(value) && value != "0")
                {
                    DateTime dateTime = Configuration.ConfigurationValues.GetFileTimeEpoch().AddTicks(long.Parse(value));
                    formatted = dateTime.ToString(Configuration.ConfigurationValues.GetDateTimeFormat());
                }
            }
            catch (Exception ex)
            {
            }

            return formatted;
        }

        /// <summary>
        /// Escapes the characters that are special in LDAP search filters as a backslash followed
        /// by two hex digits, so "PC(1)*" becomes "PC\281\29\2a". Each character is handled once,
        /// which means the backslashes added here are not escaped a second time.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var builder = new StringBuilder();
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\': builder.Append("\\5c"); break;
                    case '*': builder.Append("\\2a"); break;
                    case '(': builder.Append("\\28"); break;
                    case ')': builder.Append("\\29"); break;
                    case '\0': builder.Append("\\00"); break;
                    default: builder.Append(c); break;
                }
            }

            return builder.ToString();
        }

        
        /// <summary>
        /// Every entry matching the name is flattened into a single list, so if two computers share
        /// a cn their attributes are mixed together.
        /// </summary>
        public static List<meltaza.Models.AttributesModel> SearchEntryAttributes(string computername)
        {
            string filter = string.Format("(&(objectCategory=Computer)(cn={0}))", EscapeFilterValue(computername));
            var attributes = new List<meltaza.Models.AttributesModel>();
            // Attributes whose names appear in this list are dropped before any conversion.
            var ExcludableKeys = new List<string>() {
                Configuration.ConfigurationValues.GetExcludedAttribute1(),
                Configuration.ConfigurationValues.GetExcludedAttribute2(),
                Configuration.ConfigurationValues.GetExcludedAttribute3()
            };
            var connection = meltaza.App.Connection;
            // The whole subtree below the base is searched; referrals are not followed, so
            // entries held by other servers are not returned.
            var searchBase = meltaza.App.LoginViewModel.BaseSchema; var scope = LdapConnection.ScopeSub;

            // No attribute list is passed, and the types-only flag is false, so the values come
            // back with the entry.
            var results = connection.Search(searchBase, scope, filter, null, false, new LdapSearchConstraints() { ReferralFollowing = false });
            while (results.HasMore())
            {
                LdapEntry nextEntry = null;
                try
                {
                    nextEntry = results.Next();
                }
                catch (LdapException e)
                {
                    // An entry that fails to arrive is logged and skipped, and the loop moves on
                    // to the next result.
                    Console.WriteLine("LDAP error: " + e.LdapErrorMessage);
                    continue;
                }

                // Get the attributes of the entry
                var attributeSet = nextEntry.GetAttributeSet();
                var AttributesToBeConverted = attributeSet.Where(a => !ExcludableKeys.Contains(a.Key)).ToList();
                foreach (var attribute in AttributesToBeConverted)
                {
                    var name = attribute.Value.Name;
                    var value = attribute.Value.StringValue;
                    // Branches are tested in order and only the first matching name applies;
                    // attributes that match no branch keep their raw string value.
                    if (name == Configuration.ConfigurationValues.GetAccountExpiresAttribute())
                    {
                        value = FileTimeOrNever(value);
                    }
                    else if (name == Configuration.ConfigurationValues.GetGeneralizedTimeAttribute())
                    {
                        value = GeneralizedTimeToString(value);
                    }
                    else if (name == Configuration.ConfigurationValues.GetFileTimeAttribute())
                    {
                        value = FileTimeToString(value);
                    }
                    else if (name == Configuration.ConfigurationValues.GetSidAttribute())
                    {
                        // The SID is converted from the raw bytes, since its string form is not
                        // readable text.
                        value = SidToString(attribute.Value.ByteValue);
                    }
                    else if (name == Configuration.ConfigurationValues.GetGuidAttribute())
                    {
                        byte[] bytes = attribute.Value.ByteValue;
                        if (bytes != null && bytes.Length > 0)
                        {
                            // The Guid byte-array constructor reads the first three fields in
                            // little-endian order, so the text follows Guid's own layout.
                            System.Guid guid = new Guid(bytes);
                            value = guid.ToString();
                        }
                    }
                    else if (name == Configuration.ConfigurationValues.GetPasswordLastSetAttribute())
                    {
                        value = FileTimeToString(value);
                    }
                    else if (name == Configuration.ConfigurationValues.GetWhenChangedAttribute())
                    {
                        value = GeneralizedTimeToString(value);
                    }
                    else if (name == Configuration.ConfigurationValues.GetWhenCreatedAttribute())
                    {
                        value = GeneralizedTimeToString(value);
                    }
                    var attributeModel = new meltaza.Models.AttributesModel { Key = name, Value = value };
                    attributes.Add(attributeModel);
                }
            }

            // OrderBy is stable, so repeated keys keep the order in which the entries were read.
            attributes   = attributes.OrderBy(item => item.Key).ToList();
            return attributes;
        }
    }
}
