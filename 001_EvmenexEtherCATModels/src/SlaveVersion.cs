/*
 * Holds a slave's driver, FPGA and communication version numbers as a value that is compared field
 * by field. Equals, GetHashCode and the == and != operators all rest on the same three integer
 * fields. Parse reads the dash-separated driver-comm-fpga order that ToString writes.
 */
using System;

namespace Evmenex.EtherCAT.Models
{
    [Serializable]
    public class SlaveVersion : ICloneable, IEquatable<SlaveVersion>
    {
        public SlaveVersion()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public SlaveVersion(int driverVersion, int fpgaVersion) :
            this(driverVersion, fpgaVersion, 0)
        {
        }

        /// <summary>
        /// The two-argument constructor forwards here with CommVersion 0.
        /// </summary>
        public SlaveVersion(int driverVersion, int fpgaVersion, int commVersion)
        {
            DriverVersion = driverVersion;
            FPGAVersion = fpgaVersion;
            CommVersion = commVersion;
        }


        /// <summary>
        /// 驱动版本
        /// </summary>
        public int DriverVersion { get; set; }

        /// <summary>
        /// FPGA版本
        /// </summary>
        public int FPGAVersion { get; set; }

        /// <summary>
        /// 通讯版本
        /// </summary>
        public int CommVersion { get; set; }

        /// <summary>
        /// Clone
        /// </summary>
        public object Clone() => MemberwiseClone();

        /// <summary>
        /// Null gives false; otherwise all three fields must match, so a separate 1-2-3 instance is
        /// equal.
        /// </summary>
        public bool Equals( SlaveVersion value)
        {
            if (value == null)
            {
                return false;
            }

            return  DriverVersion == value.DriverVersion
                && FPGAVersion == value.FPGAVersion
                && CommVersion == value.CommVersion;
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The as cast yields null for any other type, so a non-SlaveVersion object is unequal.
            SlaveVersion target = obj as SlaveVersion;

            return target != null && Equals(target);
        }

        public override int GetHashCode()
        {
            // XOR of exactly the fields Equals compares keeps equal versions hashing alike.
            return DriverVersion ^ FPGAVersion ^ CommVersion;
        }

        /// <summary>
        /// 转换为当前版本对象
        /// </summary>
        public static SlaveVersion Parse( string value )
        {
            // Empty pieces are dropped, so "3--5" yields two parts, "3" and "5".
            string[] versions = value.Split('-', StringSplitOptions.RemoveEmptyEntries);

            if( versions.Length < 2)
            {
                throw new ArgumentException($"{value} is invalid version", value);
            }

            // A piece that is not an integer leaves that field at 0 instead of failing; "x-5"
            // gives DriverVersion 0.
            int.TryParse(versions[0], out int driverVersion);
            int.TryParse(versions[1], out int commVersion);
            int fpgaVersion = 0;

            // Without a third piece, or if it is not an integer, FPGA becomes -1; "3-5" gives FPGA
            // -1.
            if (versions.Length > 2 )
            {
                if( !int.TryParse(versions[2], out fpgaVersion))
                {
                    fpgaVersion = -1;
                }
            }
            else
            {
                fpgaVersion = -1; //不存储FPGA版本
            }

            // Text order is driver-comm-fpga. For example, "3-5-7" gives DriverVersion 3,
            // CommVersion 5, FPGAVersion 7, and ToString writes it back as "3-5-7".
            return new SlaveVersion(driverVersion, fpgaVersion, commVersion);
        }


        public override string ToString()
        {
            return $"{DriverVersion}-{CommVersion}-{FPGAVersion}";
        }

        public static bool operator ==( SlaveVersion v1, SlaveVersion v2)
        {
            // Casting to object avoids recursing into this operator; with a null side,
            // object.Equals is true only when both are null.
            if ((object)v1 == null || (object)v2 == null)
            {
                return object.Equals(v1, v2);
            }

            return v1.Equals(v2);
        }

        public static bool operator !=(SlaveVersion v1, SlaveVersion v2)
        {
            return !(v1==v2);
        }
    }
}
