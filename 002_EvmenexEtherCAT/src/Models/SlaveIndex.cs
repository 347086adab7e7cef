/*
 * Index and subindex pair. GetUintCode packs them into one uint with the index in the upper 16
 * bits: 0x6040 and 2 give 0x60400002.
 */
namespace Evmenex.EtherCAT.Models
{
    public class SlaveIndex
    {
        public SlaveIndex() { }

        public SlaveIndex(ushort index, byte subIndex)
        {
            Index = index;
            SubIndex = subIndex;
        }

        public ushort Index { get; set; }

        public byte SubIndex { get; set; }

        public uint GetUintCode()
        {
            return (uint)Index << 16 | SubIndex;
        }
    }
}
