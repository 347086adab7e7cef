/*
 * Value type carrying integer inertia, progress and error readings for auto-tuning.
 */
using System;

namespace Evmenex.EtherCAT.Models
{
    public struct AutoTuningProgress
    {
        public int Inertia { get; set; }

        public int Progress { get; set; }

        public int Error { get; set; }
    }
}
