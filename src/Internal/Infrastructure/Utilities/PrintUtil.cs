using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
    /// <summary>
    /// Hex dumps of raw bytes for logs and printed values.
    /// </summary>
    internal static class PrintUtil
    {
        private const int BytesPerLine = 16;
        private const string HexDigits = "0123456789ABCDEF";

        /// <summary>
        /// Appends the bytes from <paramref name="begin"/> up to, not including,
        /// <paramref name="end"/>, 16 to a line: the offset from <paramref name="begin"/>, the
        /// bytes in hex, then the printable ones as text with '.' for the rest. Lines are
        /// separated by "\r\n", and no line break follows the last one.
        /// </summary>
        public static void hexDump(StringBuilder sb, byte[] data, int begin, int end)
        {
            for (int lineStart = begin; lineStart < end; lineStart += BytesPerLine)
            {
                if (lineStart != begin)
                {
                    sb.Append("\r\n");
                }

                int lineEnd = System.Math.Min(lineStart + BytesPerLine, end);
                sb.Append((lineStart - begin).ToString("X8"));
                sb.Append(": ");
                for (int i = lineStart; i < lineStart + BytesPerLine; ++i)
                {
                    if (i < lineEnd)
                    {
                        AppendHex(sb, data[i]);
                        sb.Append(' ');
                    }
                    else
                    {
                        sb.Append("   ");
                    }
                }

                sb.Append(' ');
                for (int i = lineStart; i < lineEnd; ++i)
                {
                    char c = (char)data[i];
                    sb.Append(c >= ' ' && c < 0x7f ? c : '.');
                }
            }
        }

        /// <summary>
        /// All the bytes in hex on one line, separated by spaces: "0A FF 10".
        /// </summary>
        public static string HexDumpSingleLine(byte[] data)
        {
            var sb = new StringBuilder(data.Length * 3);
            for (int i = 0; i < data.Length; ++i)
            {
                if (i != 0)
                {
                    sb.Append(' ');
                }

                AppendHex(sb, data[i]);
            }

            return sb.ToString();
        }

        private static void AppendHex(StringBuilder sb, byte value)
        {
            sb.Append(HexDigits[value >> 4]);
            sb.Append(HexDigits[value & 0xf]);
        }
    }
}
