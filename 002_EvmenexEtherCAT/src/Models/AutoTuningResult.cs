/*
 * Value type holding integer auto-tuning results: in-place count and time, overshoot, shake count,
 * maximum current and maximum velocity.
 */
namespace Evmenex.EtherCAT.Models
{
    public struct AutoTuningResult
    {
        public int InPlaceCount { get; set; }

        public int InPlaceTime { get; set; }

        public int Overshoot { get; set; }

        public int ShakeCount { get; set; }

        public int MaxCurrent { get; set; }

        public int MaxVelocity { get; set; }
    }
}
