/*
 * Lists nine value kinds, numbered 0 to 8, from String through Int.
 */
using System;

namespace Evmenex.EtherCAT.Models
{
    public enum UserValueType
    {
        String = 0,
        Double = 1,
        Bool = 2,
        Byte = 3,
        SByte = 4,
        UShort = 5,
        Short = 6,
        Uint = 7,
        Int = 8
    }
}
