// Stand-in for Novell.Directory.Ldap.NETStandard, which no registry here serves: an LDAP v3 client
// of our own, written from the app's calls, over TcpClient and SslStream with BER as RFC 4511
// lays it out. Only the members the app calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using Novell.Directory.Ldap.Sasl;

namespace Novell.Directory.Ldap
{
    public class LdapConnection
    {
        public const int ScopeBase = 0;
        public const int ScopeSub = 2;

        TcpClient client;
        Stream stream;
        SslStream tls;
        string host;
        int messageId;

        /// <summary>Milliseconds to wait for the connection and for each answer.</summary>
        public int ConnectionTimeout { get; set; }

        /// <summary>TLS from the first byte (ldaps); set before Connect.</summary>
        public bool SecureSocketLayer { get; set; }

        /// <summary>Decides on the server's certificate, given the TLS layer's own verdict.</summary>
        public event RemoteCertificateValidationCallback UserDefinedServerCertValidationDelegate;

        /// <summary>False after Disconnect, and once the server has closed the connection.</summary>
        public bool Connected
        {
            get
            {
                if (client == null || !client.Connected)
                {
                    return false;
                }
                try
                {
                    // Nothing is awaited between operations, so anything readable now is the
                    // server ending the connection: its close, or a notice of disconnection.
                    return !client.Client.Poll(0, SelectMode.SelectRead);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public void Connect(string host, int port)
        {
            this.host = host;
            client = new TcpClient();
            try
            {
                var connecting = client.ConnectAsync(host, port);
                if (ConnectionTimeout > 0 && !connecting.Wait(ConnectionTimeout))
                {
                    throw new LdapException("Connecting to " + host + ":" + port + " timed out", LdapException.ConnectError, null);
                }
                connecting.GetAwaiter().GetResult();
            }
            catch (Exception e) when (!(e is LdapException))
            {
                client.Dispose();
                client = null;
                throw new LdapException("Cannot connect to " + host + ":" + port + ": " + e.Message, LdapException.ConnectError, null);
            }
            if (ConnectionTimeout > 0)
            {
                client.ReceiveTimeout = ConnectionTimeout;
                client.SendTimeout = ConnectionTimeout;
            }
            stream = client.GetStream();
            if (SecureSocketLayer)
            {
                StartTlsOnSocket();
            }
        }

        void StartTlsOnSocket()
        {
            tls = new SslStream(client.GetStream(), true, (sender, certificate, chain, errors) =>
            {
                var decide = UserDefinedServerCertValidationDelegate;
                return decide == null ? errors == SslPolicyErrors.None : decide(sender, certificate, chain, errors);
            });
            try
            {
                tls.AuthenticateAsClient(host);
            }
            catch (Exception e)
            {
                throw new LdapException("TLS with " + host + " failed: " + e.Message, LdapException.ConnectError, null);
            }
            stream = tls;
        }

        /// <summary>StartTLS (RFC 4511 4.14), then TLS on the same socket.</summary>
        public void StartTls()
        {
            var response = Request(0x77, w => w.String(0x80, "1.3.6.1.4.1.1466.20037"), 0x78);
            CheckResult(response);
            StartTlsOnSocket();
        }

        /// <summary>Ends TLS and goes on in the clear on the same socket.</summary>
        public void StopTls()
        {
            if (tls != null)
            {
                tls.Dispose();
                tls = null;
                stream = client.GetStream();
            }
        }

        public RootDseInfo GetRootDseInfo()
        {
            var results = Search("", ScopeBase, "(objectClass=*)", new[] { "*", "+" }, false, null);
            return new RootDseInfo(results.HasMore() ? results.Next() : null);
        }

        /// <summary>Simple bind.</summary>
        public void Bind(string dn, string passwd)
        {
            CheckResult(Request(0x60, w => w.Integer(3).String(dn).String(0x80, passwd), 0x61));
        }

        /// <summary>SASL DIGEST-MD5 bind (RFC 2831).</summary>
        public void Bind(SaslDigestMd5Request request)
        {
            // One bind request of the exchange; credentials are left out where null.
            BerElement Step(string credentials) => Request(0x60, w => w.Integer(3).String("").Sequence(0xA3, s =>
            {
                s.String("DIGEST-MD5");
                if (credentials != null) s.String(credentials);
            }), 0x61);

            var first = Step(null);
            if (ResultCode(first) != LdapException.SaslBindInProgress)
            {
                CheckResult(first);
                throw new LdapException("The server asked no DIGEST-MD5 challenge", LdapException.AuthMethodNotSupported, null);
            }
            var digest = new DigestMd5(request, "ldap/" + host);
            var second = Step(digest.Respond(ServerCredentials(first)));
            if (ResultCode(second) == LdapException.SaslBindInProgress)
            {
                digest.CheckRspAuth(ServerCredentials(second));
                CheckResult(Step(null));
                return;
            }
            CheckResult(second);
            digest.CheckRspAuth(ServerCredentials(second));
        }

        public ILdapSearchResults Search(string @base, int scope, string filter, string[] attrs, bool typesOnly, LdapSearchConstraints cons)
        {
            var entries = new List<LdapEntry>();
            int id = Send(0x63, w =>
            {
                // Size limit, time limit and alias dereferencing always go out as 0, 0 and never,
                // and cons is never read, so ReferralFollowing and the other search constraints
                // have no effect in this stub, unlike the library, which applies them to the
                // search.
                w.String(@base).Enumerated(scope).Enumerated(0).Integer(0).Integer(0).Boolean(typesOnly);
                FilterEncoder.Encode(w, filter);
                w.Sequence(0x30, a => { foreach (var name in attrs ?? new string[0]) a.String(name); });
            });
            while (true)
            {
                var op = Receive(id);
                if (op.Tag == 0x64)
                {
                    var parts = op.Children();
                    var set = new LdapAttributeSet();
                    foreach (var attribute in parts[1].Children())
                    {
                        var pair = attribute.Children();
                        set.Add(new LdapAttribute(pair[0].AsString(), pair[1].Children().Select(v => v.Content).ToList()));
                    }
                    entries.Add(new LdapEntry(set));
                }
                else if (op.Tag == 0x65)
                {
                    CheckResult(op);
                    return new LdapSearchResults(entries);
                }
                // Search result references (0x73) are not followed.
            }
        }

        public void Modify(string dn, LdapModification mod)
        {
            CheckResult(Request(0x66, w => w.String(dn).Sequence(0x30, changes => changes.Sequence(0x30, change => change
                .Enumerated(mod.Op)
                .Sequence(0x30, a => a.String(mod.Attribute.Name).Sequence(0x31, values =>
                {
                    foreach (var value in mod.Attribute.ByteValues) values.Raw(0x04, value);
                })))), 0x67));
        }

        /// <summary>Unbinds and closes the socket.</summary>
        public void Disconnect()
        {
            if (client == null)
            {
                return;
            }
            try
            {
                Send(0x42, null);
            }
            catch (Exception)
            {
            }
            finally
            {
                tls?.Dispose();
                tls = null;
                client.Dispose();
                client = null;
                stream = null;
            }
        }

        int Send(int tag, Action<BerWriter> body)
        {
            if (stream == null)
            {
                throw new LdapException("Not connected", LdapException.ConnectError, null);
            }
            int id = ++messageId;
            var message = new BerWriter().Sequence(0x30, m =>
            {
                m.Integer(id);
                if (body == null) m.Raw(tag, new byte[0]); else m.Sequence(tag, body);
            }).ToArray();
            try
            {
                stream.Write(message, 0, message.Length);
                stream.Flush();
            }
            catch (IOException e)
            {
                throw new LdapException("Sending to the server failed: " + e.Message, LdapException.ServerDown, null);
            }
            return id;
        }

        BerElement Receive(int id)
        {
            while (true)
            {
                BerElement message;
                try
                {
                    message = BerElement.Read(stream);
                }
                catch (IOException e)
                {
                    throw new LdapException("Reading from the server failed: " + e.Message, LdapException.ServerDown, null);
                }
                if (message == null)
                {
                    throw new LdapException("The server closed the connection", LdapException.ServerDown, null);
                }
                var parts = message.Children();
                long received = parts[0].AsInteger();
                if (received == 0)
                {
                    // A notice of disconnection (RFC 4511 4.4.1).
                    CheckResult(parts[1]);
                    throw new LdapException("The server ended the connection", LdapException.ServerDown, null);
                }
                if (received == id)
                {
                    return parts[1];
                }
            }
        }

        BerElement Request(int tag, Action<BerWriter> body, int responseTag)
        {
            var response = Receive(Send(tag, body));
            if (response.Tag != responseTag)
            {
                throw new LdapException("Unexpected answer from the server", LdapException.DecodingError, null);
            }
            return response;
        }

        static int ResultCode(BerElement response) => (int)response.Children()[0].AsInteger();

        static string ServerCredentials(BerElement response) =>
            response.Children().FirstOrDefault(c => c.Tag == 0x87)?.AsString() ?? "";

        static void CheckResult(BerElement response)
        {
            int code = ResultCode(response);
            if (code != LdapException.Success)
            {
                var message = response.Children()[2].AsString();
                throw new LdapException(message, code, message);
            }
        }
    }

    public class RootDseInfo
    {
        internal RootDseInfo(LdapEntry entry)
        {
            DefaultNamingContext = entry?.GetAttributeSet().GetAttribute("defaultNamingContext")?.StringValue;
        }

        public string DefaultNamingContext { get; }
    }

    public class LdapSearchConstraints
    {
        public bool ReferralFollowing { get; set; }
    }

    public interface ILdapSearchResults
    {
        bool HasMore();
        LdapEntry Next();
    }

    internal class LdapSearchResults : ILdapSearchResults
    {
        readonly Queue<LdapEntry> entries;

        public LdapSearchResults(IEnumerable<LdapEntry> entries) { this.entries = new Queue<LdapEntry>(entries); }

        public bool HasMore() => entries.Count > 0;

        public LdapEntry Next()
        {
            if (entries.Count == 0)
            {
                throw new InvalidOperationException("No more search results.");
            }
            return entries.Dequeue();
        }
    }

    public class LdapException : Exception
    {
        public const int Success = 0;
        public const int SaslBindInProgress = 14;
        public const int AuthMethodNotSupported = 7;
        public const int InvalidCredentials = 49;
        public const int ServerDown = 81;
        public const int DecodingError = 84;
        public const int FilterError = 87;
        public const int ConnectError = 91;

        public LdapException(string message, int resultCode, string serverMessage)
            : base(message)
        {
            ResultCode = resultCode;
            LdapErrorMessage = serverMessage;
        }

        public int ResultCode { get; }

        /// <summary>The server's diagnostic message, where the server sent one.</summary>
        public string LdapErrorMessage { get; }

        public override string Message => string.IsNullOrEmpty(base.Message) ? "LDAP error " + ResultCode : base.Message + " (LDAP result " + ResultCode + ")";
    }
}
