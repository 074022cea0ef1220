/*
 * Computes 16-bit CRCs over byte arrays in two ways: a table-driven reflected CRC with polynomial
 * 0x8408 and a fixed start value, and a bit-by-bit reflected CRC with polynomial 0xA001 starting
 * at 0xFFFF. The static constructor builds the 256-entry table once, before any GetCrc call reads
 * it. The count overloads process only the first count bytes, and the single-argument overloads
 * pass the whole array length.
 */
namespace Util
{
    public static class Crc16
    {
        private const ushort polynomial = 0x8408; // CRC-16-CCITT
        private const ushort initial = 0x6393;
        private static readonly ushort[] table;

        //---------------------------------
        /// <summary>
        ///  静的コンストラクタ
        /// </summary>
        static Crc16()
        {
            table = new ushort[256];

            ushort value;
            ushort temp;
            for (ushort i = 0; i < table.Length; ++i)
            {
                value = 0;
                temp = i;
                for (byte j = 0; j < 8; ++j)
                {
                    // Entry i is the remainder of byte i alone, processed LSB first. At each of
                    // the 8 steps the value shifts right, and the polynomial is XORed in when the
                    // low bit of value XOR the next input bit is set.
                    if (((value ^ temp) & 0x0001) != 0)
                    {
                        value = (ushort)((value >> 1) ^ polynomial);
                    }
                    else
                    {
                        value >>= 1;
                    }
                    temp >>= 1;
                }
                table[i] = value;
            }
        }

        //---------------------------------
        /// <summary>
        ///  CRCを求める
        /// </summary>
        /// <returns>CRCコード</returns>
        public static ushort GetCrc(this byte[] source)
        {
            return source.GetCrc(source.Length);
        }

        //---------------------------------
        /// <summary>
        ///  CRCを求める
        /// </summary>
        /// <returns>CRCコード</returns>
        public static ushort GetCrc(this byte[] source, int count)
        {
            ushort crc = initial;

            // count must not exceed source.Length, or the indexing throws. With count 0 the
            // initial value is returned unchanged.
            for (int i = 0; i < count; ++i)
            {
                // The low byte of the running CRC XOR the data byte selects a table entry, which
                // stands in for eight bit steps, while the high byte shifts down.
                byte index = (byte)(crc ^ source[i]);
                crc = (ushort)((crc >> 8) ^ table[index]);
            }

            return crc;
        }

        //---------------------------------
        /// <summary>
        ///  CRCを求める
        /// </summary>
        /// <returns>CRCコード</returns>
        public static ushort GetCrcMbus(this byte[] source)
        {
            return source.GetCrcMbus(source.Length);
        }

        //---------------------------------
        /// <summary>
        ///  CRCを求める
        /// </summary>
        /// <returns>CRCコード</returns>
        public static ushort GetCrcMbus(this byte[] source, int count)
        {
            ushort crc = 0xFFFF; // Mbusから

            for(int i = 0; i < count; i++)
            {
                // Each byte is XORed into the low byte and then shifted out bit by bit. With count
                // 0 the result is 0xFFFF.
                crc ^= source[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x0001) != 0) // LSBをチェック
                    {
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    }
                    else
                    {
                        crc = (ushort)(crc >> 1);
                    }
                }
            }

            return crc;
        }
    }
}
