/*
 * Opens and binds an LDAP connection from the login form's choices, then publishes the connection
 * and the form on the shared meltaza.App state for later searches. Login picks DIGEST-MD5 or
 * simple bind, each over plain or TLS transport. It reads the server's default naming context from
 * the root DSE to fill BaseDomain and BaseSchema, then calls LoadMaxPageSize. LoadMaxPageSize and
 * LoadBaseSchema run base-scope searches through meltaza.App.Connection and read
 * meltaza.App.LoginViewModel, so both need Login to have finished first.
 */
using Novell.Directory.Ldap;
using Novell.Directory.Ldap.Sasl;
using Repositories;
using Configuration;
using LdapHelpers;
using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace LdapAuthentication
{
    class LdapLogin
    {
        public LdapLogin()
        {

        }
        /// <summary>
        /// The digest flags are tested before the simple ones, so if both kinds are set the digest
        /// branch wins. Exceptions from Connect, Bind or the page size read reach the caller; a
        /// refused bind disconnects first.
        /// </summary>
        public static void Login(adsignify.ViewModels.LoginViewModel model)
        {
            // ExtractUserName reduces the user name before either bind; the simple branch later
            // appends a string-table value and BaseDomain to this reduced form.
            var user = LdapValueConverter.ExtractUserName(model.Username);
            // Holds the raw default naming context, which becomes BaseSchema, while BaseDomain
            // gets the form cleaned by CleanMultiValue.
            string namingContext = string.Empty;

            var connection = new LdapConnection();
            connection.ConnectionTimeout = ConfigurationValues.ConnectionTimeout;
            var port = ConfigurationValues.SimplePort;

            if (model.DigestMD5_IsPlain || model.DigestMD5_IsSSL)
            {
                // Both digest variants use DigestPort; the TLS variant upgrades this same
                // connection with StartTls instead of switching ports.
                port = ConfigurationValues.DigestPort;

                //https://ldapwiki.com/wiki/DIGEST-MD5%20Code%20Samples
                //https://ldapwiki.com/wiki/SSL
                connection.Connect(model.Host, port);

                // The root DSE is read before any bind, so the server must answer this lookup
                // without credentials.
                var dse = connection.GetRootDseInfo();
                namingContext = dse.DefaultNamingContext;
                model.BaseDomain = LdapValueConverter.CleanMultiValue(namingContext);

                SaslDigestMd5Request digestMD5Request = new SaslDigestMd5Request(user, model.Password, model.BaseDomain, model.Host);

                if (model.DigestMD5_IsSSL)
                {
                    // Only a certificate with no policy errors is accepted, and the handler is
                    // added before StartTls so it is in place for the handshake.
                    connection.UserDefinedServerCertValidationDelegate += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                    connection.StartTls();
                }

                try
                {
                    connection.Bind(digestMD5Request);
                }
                catch (Exception)
                {
                    // A refused bind leaves nothing to use the connection for.
                    connection.Disconnect();
                    throw;
                }
            }
            else if (model.Simple_IsSSL || model.Simple_IsPlain)
            {
                if (model.Simple_IsSSL)
                {
                    // SecureSocketLayer is set before Connect, so the socket on SimpleSslPort uses
                    // TLS from the start rather than upgrading later.
                    port = ConfigurationValues.SimpleSslPort;
                    connection.UserDefinedServerCertValidationDelegate += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                    connection.SecureSocketLayer = true;
                }

                connection.Connect(model.Host, port);

                var dse = connection.GetRootDseInfo();
                namingContext = dse.DefaultNamingContext;
                model.BaseDomain = LdapValueConverter.CleanMultiValue(namingContext);

                // Simple bind takes the reduced user name, a string-table value and BaseDomain,
                // joined in that order.
                user = user + ResourceHost.StringTable.GetString(13388) + model.BaseDomain;

                //https://ldapwiki.com/wiki/Simple%20Authentication
                try
                {
                    connection.Bind(user, model.Password);
                }
                catch (Exception)
                {
                    // A refused bind leaves nothing to use the connection for.
                    connection.Disconnect();
                    throw;
                }
            }

            // Reached only after a successful bind, since a failed bind rethrows above and leaves
            // the shared state unchanged.
            meltaza.App.Connection = connection;
            model.BaseSchema = namingContext;

            // Must come before LoadMaxPageSize, which builds its search base from
            // App.LoginViewModel.BaseSchema.
            meltaza.App.LoginViewModel = model;

            //check and get settings
            LoadMaxPageSize();
        }

        /// <summary>
        /// Reads one attribute of the root DSE (empty base, base scope) into
        /// App.LoginViewModel.BaseSchema, storing null if the attribute is missing. An entry whose
        /// read fails is logged and skipped, and the loop stops after the first entry it reads.
        /// </summary>
        public static void LoadBaseSchema()
        {
            var searchConnection = meltaza.App.Connection;
            var searchBase = "";
            var searchScope = LdapConnection.ScopeBase;
            var searchFilter = ResourceHost.StringTable.GetString(13394);

            bool typesOnly = false;
            var searchConstraints = new LdapSearchConstraints { ReferralFollowing = false };

            var searchResults = searchConnection.Search(searchBase, searchScope, searchFilter, null, typesOnly, searchConstraints);

            while (searchResults.HasMore())
            {

                LdapEntry nextEntry = null;
                try
                {
                    nextEntry = searchResults.Next();
                }
                catch (LdapException e)
                {
                    System.Console.WriteLine(ResourceHost.StringTable.GetString(12532) + e.LdapErrorMessage);
                    //Exception is thrown, go for next entry
                    continue;
                }

                var attributeSet = nextEntry.GetAttributeSet();

                meltaza.App.LoginViewModel.BaseSchema = LdapAttributeReader.GetAttributeString(attributeSet, ResourceHost.StringTable.GetString(13428));

                break;
            }
        }

        /// <summary>
        /// Takes the first value that contains a string-table marker from a list attribute of the
        /// entry at BaseSchema, removes another marker and parses the rest into App.MaxPageSize.
        /// Any empty step breaks out and leaves MaxPageSize unchanged.
        /// </summary>
        public static void LoadMaxPageSize()
        {
            var searchConnection = meltaza.App.Connection;
            var searchBase = string.Format(ResourceHost.StringTable.GetString(13460), meltaza.App.LoginViewModel.BaseSchema);
            var searchScope = LdapConnection.ScopeBase;
            var searchFilter = ResourceHost.StringTable.GetString(13394);

            bool typesOnly = false;
            var searchConstraints = new LdapSearchConstraints { ReferralFollowing = false };

            var searchResults = searchConnection.Search(searchBase, searchScope, searchFilter, null, typesOnly, searchConstraints);

            // Base scope yields at most one entry, and every path after a successful read ends in
            // break.
            while (searchResults.HasMore())
            {

                LdapEntry nextEntry = null;
                try
                {
                    nextEntry = searchResults.Next();
                }
                catch (LdapException e)
                {
                    System.Console.WriteLine(ResourceHost.StringTable.GetString(12532) + e.LdapErrorMessage);
                    //Exception is thrown, go for next entry
                    continue;
                }

                var attributeSet = nextEntry.GetAttributeSet();

                string[] userConfigs = LdapAttributeReader.GetAttributeStringArray(attributeSet, ResourceHost.StringTable.GetString(13682));

                if (userConfigs == null)
                {
                    break;
                }

                var values = userConfigs?.ToList();

                if (values?.Count <= 0)
                {
                    break;
                }

                var maxPageSizeLimit = values.Where(x => x.Contains(ResourceHost.StringTable.GetString(13744)))?.FirstOrDefault();

                if (maxPageSizeLimit == null)
                {
                    break;
                }

                var maxPageSize = maxPageSizeLimit?.Replace(ResourceHost.StringTable.GetString(13716), "");

                if (string.IsNullOrEmpty(maxPageSize))
                {
                    break;
                }

                meltaza.App.MaxPageSize = int.Parse(maxPageSize);

                break;
            }
        }
    }
}
