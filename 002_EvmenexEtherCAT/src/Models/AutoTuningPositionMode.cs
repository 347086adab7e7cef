/*
 * Option sets for auto tuning: position mode, response level and the unit used for values.
 */
namespace Evmenex.EtherCAT.Models
{
    public enum AutoTuningPositionMode
    {
        Position = 0,

        Trace = 1
    }
    public enum AutoTuningResponseMode
    {
        Middle = 0,

        Low = 1,

        High = 2
    }

    public enum AutoTuningUnit
    {
        Encoder = 0,

        Command = 1,

        Rpm = 2
    }
}
