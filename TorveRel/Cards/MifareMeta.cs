/*
 * Carries a block address, key and data between caller and card workers; MifareGeneralBlock maps
 * sector and block to one absolute block number.
 */
namespace TorveRel.Cards
{
    public struct MifareMeta
    {
        public byte block;
        public byte sector;
        public byte[] key;
        public byte[] data;
        public byte MifareGeneralBlock
        {
            get
            {
                return (byte)MifareUtil.GetRealBlock(sector, block);
            }
            set
            {
                MifareUtil.SetRealBlock(value, out sector, out block);
            }
        }
    }
}
