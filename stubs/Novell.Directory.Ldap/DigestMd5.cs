// SASL DIGEST-MD5 for the LDAP client stand-in, as RFC 2831 has it (qop auth, charset utf-8).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Novell.Directory.Ldap.Sasl
{
    public class SaslDigestMd5Request
    {
        public SaslDigestMd5Request(string authenticationId, string password, string realmName, string host)
        {
            AuthorizationId = authenticationId;
            Password = password;
            RealmName = realmName;
            Host = host;
        }

        public string AuthorizationId { get; }
        public string Password { get; }
        public string RealmName { get; }
        public string Host { get; }
    }
}

namespace Novell.Directory.Ldap
{
    internal class DigestMd5
    {
        readonly Sasl.SaslDigestMd5Request request;
        readonly string digestUri;
        string expectedRspAuth;

        public DigestMd5(Sasl.SaslDigestMd5Request request, string digestUri)
        {
            this.request = request;
            this.digestUri = digestUri;
        }

        /// <summary>The client's answer to the server's challenge.</summary>
        public string Respond(string challenge)
        {
            var fields = Parse(challenge);
            if (!fields.TryGetValue("nonce", out var nonce))
            {
                throw new LdapException("DIGEST-MD5 challenge without a nonce", LdapException.DecodingError, null);
            }
            if (fields.TryGetValue("qop", out var qops) && !qops.Split(',').Select(q => q.Trim()).Contains("auth"))
            {
                throw new LdapException("The server offers no DIGEST-MD5 qop auth", LdapException.AuthMethodNotSupported, null);
            }
            var realm = request.RealmName ?? (fields.TryGetValue("realm", out var offered) ? offered : "");
            var cnonce = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=');
            const string nc = "00000001";

            byte[] secret = Md5(Encoding.UTF8.GetBytes(request.AuthorizationId + ":" + realm + ":" + request.Password));
            byte[] a1 = secret.Concat(Encoding.UTF8.GetBytes(":" + nonce + ":" + cnonce)).ToArray();
            string ha1 = Hex(Md5(a1));
            string Kd(string a2) => Hex(Md5(Encoding.UTF8.GetBytes(ha1 + ":" + nonce + ":" + nc + ":" + cnonce + ":auth:" + Hex(Md5(Encoding.UTF8.GetBytes(a2))))));
            expectedRspAuth = Kd(":" + digestUri);

            return "charset=utf-8,username=\"" + Quote(request.AuthorizationId) + "\",realm=\"" + Quote(realm) + "\",nonce=\"" + Quote(nonce) +
                "\",nc=" + nc + ",cnonce=\"" + cnonce + "\",digest-uri=\"" + Quote(digestUri) + "\",response=" + Kd("AUTHENTICATE:" + digestUri) + ",qop=auth";
        }

        /// <summary>Checks that the server knew the password too.</summary>
        public void CheckRspAuth(string serverFinal)
        {
            if (!Parse(serverFinal).TryGetValue("rspauth", out var rspauth) || rspauth != expectedRspAuth)
            {
                throw new LdapException("The server's DIGEST-MD5 rspauth does not match", LdapException.InvalidCredentials, null);
            }
        }

        static Dictionary<string, string> Parse(string text)
        {
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int pos = 0;
            while (pos < text.Length)
            {
                while (pos < text.Length && (text[pos] == ',' || char.IsWhiteSpace(text[pos]))) pos++;
                int eq = text.IndexOf('=', pos);
                if (eq < 0) break;
                string key = text.Substring(pos, eq - pos).Trim();
                pos = eq + 1;
                var value = new StringBuilder();
                if (pos < text.Length && text[pos] == '"')
                {
                    for (pos++; pos < text.Length && text[pos] != '"'; pos++)
                    {
                        if (text[pos] == '\\' && pos + 1 < text.Length) pos++;
                        value.Append(text[pos]);
                    }
                    pos++;
                }
                else
                {
                    for (; pos < text.Length && text[pos] != ','; pos++) value.Append(text[pos]);
                }
                if (!fields.ContainsKey(key)) fields[key] = value.ToString().Trim();
            }
            return fields;
        }

        static string Quote(string value) => value.Replace("\\", "\\\\").Replace("\"", "\\\"");

        static byte[] Md5(byte[] data)
        {
            using (var md5 = MD5.Create()) return md5.ComputeHash(data);
        }

        static string Hex(byte[] data) => string.Concat(data.Select(b => b.ToString("x2")));
    }
}
