/*
 * Reads attribute values from Novell LDAP attribute sets and turns one directory object's
 * attributes into sorted key/value models. QueryAttributes searches the subtree under
 * App.LoginViewModel.BaseSchema on the shared App.Connection, using a filter built from the
 * escaped samAccountName. It drops three configured attribute names, converts time, SID and GUID
 * values to readable text and sorts the result by name. The two getters swallow read failures and
 * return null instead.
 */
using Novell.Directory.Ldap;
using Configuration;
using LdapHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Repositories
{
    class LdapAttributeReader
    {
        /// <summary>
        /// Gets the LDAP attribute
        /// </summary>
        /// <param name="attributeSet">Attribute set</param>
        /// <param name="key">Key attribute</param>
        /// <returns></returns>
        public static string GetAttributeString(LdapAttributeSet attributeSet, string key)
        {
            // Any exception while reading the attribute is swallowed, so null means absent or
            // unreadable; LdapLogin relies on this to stop quietly.
            try
            {
                return attributeSet.GetAttribute(key).StringValue;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Gets the LDAP attribute
        /// </summary>
        /// <param name="attributeSet">Attribute set</param>
        /// <param name="key">Key attribute</param>
        /// <returns></returns>
        public static string[] GetAttributeStringArray(LdapAttributeSet attributeSet, string key)
        {
            try
            {
                // Returns every value of a multi-valued attribute, unlike GetAttributeString,
                // which returns one; null on any read failure.
                return attributeSet.GetAttribute(key).StringValueArray;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// LDAP attributes of computer
        /// </summary>
        /// <param name="samAccountName"></param>
        /// <returns></returns>
        public static List<meltaza.Models.AttributesModel> QueryAttributes(string samAccountName)
        {
            List<meltaza.Models.AttributesModel> attributes = new List<meltaza.Models.AttributesModel>();
 
            // Attribute names listed here are dropped from every entry before conversion.
            List<string> valuesToIgnore = new List<string>();
            valuesToIgnore.Add(ConfigurationValues.GetExcludedAttribute1());
            valuesToIgnore.Add(ConfigurationValues.GetExcludedAttribute2());
            valuesToIgnore.Add(ConfigurationValues.GetExcludedAttribute3());

            var searchConnection = meltaza.App.Connection;
            // The account name is escaped before it is formatted into the filter, so special
            // characters in it match literally.
            var searchFilter = string.Format(ResourceHost.StringTable.GetString(12550), EscapeFilterValue(samAccountName));
            var searchBase = meltaza.App.LoginViewModel.BaseSchema;
            var searchScope = LdapConnection.ScopeSub;

            bool typesOnly = false;
            var searchConstraints = new LdapSearchConstraints { ReferralFollowing = false };

            var searchResults = searchConnection.Search(searchBase, searchScope, searchFilter, null, typesOnly, searchConstraints);

            // Results from every matching entry go into one list, and an entry whose read fails is
            // logged and skipped.
            while (searchResults.HasMore())
            {
                LdapEntry nextEntry = null;
                try
                {
                    nextEntry = searchResults.Next();
                }
                catch (LdapException e)
                {
                    Console.WriteLine(ResourceHost.StringTable.GetString(12532) + e.LdapErrorMessage);
                    //Exception is thrown, go for next entry
                    continue;
                }

                var attributeSet = nextEntry.GetAttributeSet();

                var properties = attributeSet.Where(a => !valuesToIgnore.Contains(a.Key)).ToList();

                foreach (var item in properties)
                {
                    string attributeName = item.Value.Name;
                    // Only one string value is taken per attribute, so the extra values of a
                    // multi-valued attribute are not shown.
                    string attributeVal = item.Value.StringValue;

                    // The names come from configuration and are tested in order: the first match
                    // decides the conversion, and any other attribute keeps its raw string.
                    if (attributeName == ConfigurationValues.GetAccountExpiresAttribute())
                    {
                        attributeVal = LdapValueConverter.FileTimeOrNever(attributeVal);
                    }
                    else if (attributeName == ConfigurationValues.GetGeneralizedTimeAttribute())
                    {
                        attributeVal = LdapValueConverter.GeneralizedTimeToString(attributeVal);
                    }
                    else if (attributeName == ConfigurationValues.GetFileTimeAttribute())
                    {
                        attributeVal = LdapValueConverter.FileTimeToString(attributeVal);
                    }
                    else if (attributeName == ConfigurationValues.GetSidAttribute())
                    {
                        // SID and GUID are binary, so they are read from ByteValue rather than
                        // from the string form.
                        attributeVal = LdapValueConverter.SidToString(item.Value.ByteValue);
                    }
                    else if (attributeName == ConfigurationValues.GetGuidAttribute())
                    {
                        var guidBytes = item.Value.ByteValue;

                        // With no bytes the raw string stays; System.Guid expects exactly 16
                        // bytes.
                        if (guidBytes?.Length > 0)
                        {
                            var guid = new System.Guid(guidBytes);
                            attributeVal = guid.ToString();
                        }
                    }
                    else if (attributeName == ConfigurationValues.GetPasswordLastSetAttribute())
                    {
                        attributeVal = LdapValueConverter.FileTimeToString(attributeVal);
                    }
                    else if (attributeName == ConfigurationValues.GetWhenChangedAttribute())
                    {
                        attributeVal = LdapValueConverter.GeneralizedTimeToString(attributeVal);
                    }
                    else if (attributeName == ConfigurationValues.GetWhenCreatedAttribute())
                    {
                        attributeVal = LdapValueConverter.GeneralizedTimeToString(attributeVal);
                    }

                    var attr = new meltaza.Models.AttributesModel();
                    attr.Key = attributeName;
                    attr.Value = attributeVal;

                    attributes.Add(attr);
                }
            }

            // OrderBy is stable, so attributes with the same name from several entries keep their
            // search order.
            attributes = attributes.OrderBy(x => x.Key).ToList();

            return attributes;
        }

        /// <summary>
        /// Escapes the characters that carry meaning in an LDAP search filter as a backslash and
        /// two hex digits, per RFC 4515, and returns null or empty input as it is. For example a*b
        /// becomes a\2ab, and an input already holding \28 becomes \5c28, so no existing escape is
        /// kept.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }

            return escaped.ToString();
        }
    }
}
