/*
 * Value type of settings for an auto-tuning run: an integer run mode, the CurrentPosition, Start
 * and End values as doubles, tortuial velocity and acceleration, preset rate, velocity limit and
 * the CanBlockTuningFail flag.
 */
namespace Evmenex.EtherCAT.Models
{
    public struct AutoTuningRuningSetup
    {
        public int RunMode { get; set; }

        public double CurrentPosition { get; set; }

        public double Start { get; set; }

        public double End { get; set; }

        public int TortuialVelocity { get; set; }

        public int TortuialAcceleration { get; set; }

        public int PresetRate { get; set; }

        public bool CanBlockTuningFail { get; set; }

        public int VelocityLimit { get; set; }
    }
}
