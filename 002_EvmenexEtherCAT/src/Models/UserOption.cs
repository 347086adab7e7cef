/*
 * Integer value paired with a name. ToString renders them as value, colon, name, so 3 and Fast
 * give "3: Fast".
 */
namespace Evmenex.EtherCAT.Models
{
    public class UserOption
    {
        public UserOption() { }

        public UserOption(int value, string name)
        {
            this.Value = value;
            this.Name = name;
        }

        public int Value { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Value, Name);
        }
    }
}
