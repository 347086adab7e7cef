/*
 * Describes one entry addressed by a 16-bit index and an 8-bit subindex, with its raw byte value
 * and text metadata. Clone copies every field shallowly and then gives the copy its own Value
 * array, so later edits to one item's bytes don't reach the other. Custom serialization writes and
 * reads only Value, so every other property comes back at its default after a round trip.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Evmenex.EtherCAT.Models
{
    [DebuggerDisplay("{Index}.{SubIndex} -- {Name}")]
    [Serializable]
    public class ObjectItem : ISerializable, ICloneable
    {
        public ObjectItem() { }

        protected ObjectItem(SerializationInfo info, StreamingContext context)
        {
            Value = info.GetValue("Value", typeof(Byte[])) as Byte[];
        }

        public ushort Index { get; set; }

        public byte SubIndex { get; set; }

        public int Length { get; set; }

        public byte[] Value { get; set; }

        public string DataType { get; set; }

        public string Name { get; set; }

        public string Minimum { get; set; }

        public string Maximum { get; set; }

        public string Default { get; set; }

        public string Unit { get; set; }

        public string Access { get; set; }

        public string Mapping { get; set; }

        public string Remark { get; set; }

        public string ForceType { get; set; }

        public bool IsReadOnly { get; set; }

        public bool Visible { get; set; }

        public object Clone()
        {
            var copy = (ObjectItem)MemberwiseClone();
            // A null Value stays null in the copy.
            if (Value != null)
            {
                copy.Value = new byte[Value.Length];
                Array.Copy(Value, copy.Value, Value.Length);
            }
            return copy;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Value", Value);
        }
    }
}
