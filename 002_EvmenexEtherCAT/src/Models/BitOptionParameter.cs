/*
 * A BitParameter with a list of named integer options that starts empty, so callers can add to it
 * at once.
 */
using System.Collections.Generic;

namespace Evmenex.EtherCAT.Models
{
    public class BitOptionParameter : BitParameter
    {
        public BitOptionParameter()
        {
            UserOptions = new List<UserOption>();
        }

        public List<UserOption> UserOptions { get; set; }
    }
}
