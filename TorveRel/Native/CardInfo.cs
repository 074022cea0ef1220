/*
 * Sequential, byte-packed layout for marshalling card data from native code: two ATQA bytes, SAK,
 * a size byte, and fixed UID and ATS buffers whose lengths come from Defines.
 */
using System.Runtime.InteropServices;

namespace TorveRel.Native
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    struct CardInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] atqa;
        public byte sak;
        public byte size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Defines.LongUidSize)]
        public byte[] uid;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Defines.AtsMaxSize)]
        public byte[] ats;
    }
}
