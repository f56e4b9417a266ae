// Stand-in for System.Security.Principal.SecurityIdentifier, whose framework build throws
// PlatformNotSupportedException off Windows: reads a binary SID and writes its S-R-I-S… form.
using System;
using System.Text;

namespace System.Security.Principal
{
    public class SecurityIdentifier
    {
        readonly string value;

        public SecurityIdentifier(byte[] binaryForm, int offset)
        {
            if (binaryForm == null || binaryForm.Length - offset < 8)
            {
                throw new ArgumentException("Not a binary SID.", nameof(binaryForm));
            }
            int count = binaryForm[offset + 1];
            if (binaryForm[offset] != 1 || count > 15 || binaryForm.Length - offset < 8 + 4 * count)
            {
                throw new ArgumentException("Not a binary SID.", nameof(binaryForm));
            }
            long authority = 0;
            for (int i = 2; i < 8; i++)
            {
                authority = (authority << 8) | binaryForm[offset + i];
            }
            var text = new StringBuilder("S-1-").Append(authority);
            for (int i = 0; i < count; i++)
            {
                text.Append('-').Append(BitConverter.ToUInt32(binaryForm, offset + 8 + 4 * i));
            }
            value = text.ToString();
        }

        public override string ToString() => value;
    }
}
