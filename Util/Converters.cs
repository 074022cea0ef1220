/*
 * Converts between hex text and byte arrays, and renders an unsigned integer as lowercase hex
 * padded to whole bytes.
 */
using System;
using System.Linq;

namespace Util
{
    public static class Converters
    {
        // バイト配列文字列→バイト配列 (0-F)に対応
        public static byte[] StringToByteArray(this string hex)
        {
            if ((hex != null) && (0 < hex.Length))
            {
                // Parses two characters at every even index, so "0aFF" yields {0x0A, 0xFF}. With
                // an odd length, the last Substring call throws.
                return Enumerable.Range(0, hex.Length)
                                 .Where(x => x % 2 == 0)
                                 .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                                 .ToArray();
            }

            return null;
        }


        // バイト配列→バイト配列文字列 (0-F)に対応
        public static string ByteArrayToString(this byte[] array)
        {
            if (array != null)
            {
                // BitConverter produces "0A-FF", so removing the dashes gives uppercase "0AFF". An
                // empty array gives an empty string.
                return BitConverter.ToString(array).Replace("-", "").Trim();
            }

            return null;
        }

        public static string IntToHex(this ulong val)
        {
            var rtn = val.ToString("x");
            if (0 != rtn.Length % 2)
            { // すべてバイト単位の配列とする
                // For example, 0xABC formats as "abc" and becomes "0abc", while zero becomes "00".
                rtn = "0" + rtn;
            }

            return rtn;
        }
    }
}
