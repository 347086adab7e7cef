/*
 * Value type grouping the response mode, position mode, unit and integer range of one auto-tuning
 * run.
 */
using System;

namespace Evmenex.EtherCAT.Models
{
    public struct AutoTuningMode
    {
        public AutoTuningResponseMode ResponseMode { get; set; }

        public AutoTuningPositionMode PositionMode { get; set; }

        public AutoTuningUnit Unit { get; set; }

        public int Range { get; set; }
    }
}
