// BER encoding and decoding of LDAP messages as RFC 4511 lays them out (definite lengths only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Novell.Directory.Ldap
{
    /// <summary>Builds one BER element; nested elements are written into their parent's body.</summary>
    internal class BerWriter
    {
        readonly MemoryStream body = new MemoryStream();

        public BerWriter Raw(int tag, byte[] content)
        {
            body.WriteByte((byte)tag);
            WriteLength(body, content.Length);
            body.Write(content, 0, content.Length);
            return this;
        }

        public BerWriter String(int tag, string value) => Raw(tag, Encoding.UTF8.GetBytes(value ?? ""));

        public BerWriter String(string value) => String(0x04, value);

        public BerWriter Integer(long value, int tag = 0x02)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)(value & 0xFF));
                value >>= 8;
            } while (value != 0 && value != -1);
            if ((value == 0 && (bytes[0] & 0x80) != 0) || (value == -1 && (bytes[0] & 0x80) == 0))
            {
                bytes.Insert(0, (byte)value);
            }
            return Raw(tag, bytes.ToArray());
        }

        public BerWriter Enumerated(int value) => Integer(value, 0x0A);

        public BerWriter Boolean(bool value, int tag = 0x01) => Raw(tag, new[] { value ? (byte)0xFF : (byte)0 });

        public BerWriter Sequence(int tag, Action<BerWriter> content)
        {
            var inner = new BerWriter();
            content(inner);
            return Raw(tag, inner.ToArray());
        }

        public byte[] ToArray() => body.ToArray();

        static void WriteLength(Stream stream, int length)
        {
            if (length < 0x80)
            {
                stream.WriteByte((byte)length);
                return;
            }
            var bytes = new List<byte>();
            for (int rest = length; rest > 0; rest >>= 8)
            {
                bytes.Insert(0, (byte)(rest & 0xFF));
            }
            stream.WriteByte((byte)(0x80 | bytes.Count));
            stream.Write(bytes.ToArray(), 0, bytes.Count);
        }
    }

    /// <summary>One decoded BER element: its tag and its content bytes.</summary>
    internal class BerElement
    {
        public int Tag;
        public byte[] Content;

        public List<BerElement> Children()
        {
            var list = new List<BerElement>();
            var content = new MemoryStream(Content);
            while (content.Position < content.Length)
            {
                list.Add(Read(content, "Truncated BER element", LdapException.DecodingError));
            }
            return list;
        }

        public string AsString() => Encoding.UTF8.GetString(Content);

        public long AsInteger()
        {
            long value = (Content.Length > 0 && (Content[0] & 0x80) != 0) ? -1 : 0;
            foreach (var b in Content)
            {
                value = (value << 8) | b;
            }
            return value;
        }

        /// <summary>Reads one whole element from the stream; null when the stream has ended.</summary>
        public static BerElement Read(Stream stream) => Read(stream, "The server closed the connection", LdapException.ServerDown);

        /// <summary>
        /// One element from where the stream stands; an element cut short throws the given message
        /// and result code.
        /// </summary>
        static BerElement Read(Stream stream, string truncated, int code)
        {
            int tag = stream.ReadByte();
            if (tag < 0)
            {
                return null;
            }
            int ReadByte()
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new LdapException(truncated, code, null);
                }
                return b;
            }
            int length = ReadByte();
            if ((length & 0x80) != 0)
            {
                // A first length byte of 0x80, the X.690 indefinite form, gives count 0 and so
                // reads as an empty element, where X.690 would run the content up to two zero
                // bytes.
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | ReadByte();
                }
            }
            if (length < 0)
            {
                throw new LdapException(truncated, code, null);
            }
            var content = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = stream.Read(content, read, length - read);
                if (n <= 0)
                {
                    throw new LdapException(truncated, code, null);
                }
                read += n;
            }
            return new BerElement { Tag = tag, Content = content };
        }
    }
}
