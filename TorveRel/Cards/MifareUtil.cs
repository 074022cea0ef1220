/*
 * Converts between absolute block numbers and sector/block pairs for a layout of 32 four-block
 * sectors followed by sixteen-block sectors, and finds the trailer block of a block's sector.
 */
namespace TorveRel.Cards
{
    public static class MifareUtil
    {
        private static readonly uint SectorBoundary = 32;
        private static readonly uint BlockCountBeforeBoundary = 4;
        private static readonly uint BlockCountAfterBoundary = 16;
        private static readonly uint BlockBoundary = SectorBoundary * BlockCountBeforeBoundary;

        /// <summary>
        /// Example: 45 gives sector 11, block 1. 130 minus 128 leaves 2, giving sector 32, block 2.
        /// </summary>
        public static void SetRealBlock(uint generalBlock, out byte sector, out byte block)
        {
            if (generalBlock < BlockBoundary)
            {
                sector = (byte)(generalBlock >> 2);
                block = (byte)(generalBlock & 3);
            }
            else
            {
                generalBlock -= BlockBoundary;

                sector = (byte)(SectorBoundary + (generalBlock >> (int)BlockCountBeforeBoundary));

                block = (byte)(generalBlock & 15);
            }
        }

        public static uint GetRealBlock(in uint sector, in uint block)
        {
            if (sector < SectorBoundary)
            {
                return (sector * BlockCountBeforeBoundary + block);
            }
            else
            {
                return (BlockBoundary + ((sector - SectorBoundary) * BlockCountAfterBoundary) + block);
            }
        }

        public static uint GetSectorTrailer(uint block)
        {
            // Bit 0x80 marks blocks 128–255, which lie in sixteen-block sectors: 45 gives 47,
            // while 149 (0x95) gives 159 (0x9F).
            if ((block & 0x80) == 0)
            {
                return block | 3;
            }
            else
            {
                return block | 15;
            }
        }

        public static bool IsSectorTrailer(uint block)
        {
            return block == GetSectorTrailer(block);
        }
    }
}
