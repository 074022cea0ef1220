/*
 * Size constants for UIDs, keys and blocks. LongUidSize and AtsMaxSize fix the array lengths in
 * the marshalled CardInfo struct, so changing them changes its native layout.
 */
namespace TorveRel.Native
{
    public static class Defines
    {
        public const ushort MinUidSize = 4;
        public const ushort MaxUidSize = 7;
        public const ushort LongUidSize = 10;
        public const ushort AtsMaxSize = 64;
        public const ushort AesKeyLength = 16;
        public const ushort ShortKeyLength = 6;
        public const ushort SharedKeyMaxSize = 24;
        public const ushort SharedKeyActualLength = 16;
        public const ushort PublicKeyMaxSize = 25;
        public const ushort MfrBlockSize = 16;
    }
}
