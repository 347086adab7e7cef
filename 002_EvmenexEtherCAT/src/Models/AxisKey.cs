/*
 * Key for one axis of one numbered device, compared by value: two keys are equal when Number and
 * Axis both match, and GetHashCode mixes the same two fields so equal keys hash alike. That lets
 * it serve as a dictionary or set key, as long as Number and Axis are not changed while it is
 * stored.
 */
using System;

namespace Evmenex.EtherCAT.Models
{
    public class AxisKey : IEquatable<AxisKey>
    {
        public AxisKey() { }

        public AxisKey(int number, int axis)
        {
            Number = number;
            Axis = axis;
        }

        public int Number { get; set; }

        public int Axis { get; set; }

        public bool Equals(AxisKey other)
        {
            return Number == other.Number && Axis == other.Axis;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (obj is AxisKey other) return Equals(other);
            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = -125807916;
            hashCode = hashCode * -1521134295 + Number.GetHashCode();
            hashCode = hashCode * -1521134295 + Axis.GetHashCode();
            return hashCode;
        }
    }
}
