/*
 * Describes one bit by name, boolean value, unit and bit number.
 */
namespace Evmenex.EtherCAT.Models
{
    public class BitParameter
    {
        public string Name { get; set; }

        public bool Value { get; set; }

        public string Unit { get; set; }

        public int Bit { get; set; }
    }
}
