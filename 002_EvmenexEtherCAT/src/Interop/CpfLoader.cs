/*
 * P/Invoke bindings to Evmenex.Cpf.dll: a load by path yields an integer handle, which the other
 * calls take to count, name, version or save firmware entries by index, and to close.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace Evmenex.EtherCAT.Interop
{
    /// <summary>
    /// The values must match the native codes, since the enum is marshalled as its underlying int.
    /// </summary>
    public enum CpfStatus
    {
        Success = 0,
        Failed = 1,
        Error = 2,
    }

    internal static class Cpf
    {
        /// <summary>
        /// The handle comes back through cpfId.
        /// </summary>
        [DllImport("Evmenex.Cpf.dll", EntryPoint = "load_cpf", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern CpfStatus LoadCpf(string path, ref int cpfId);

        [DllImport("Evmenex.Cpf.dll", EntryPoint = "close_cpf", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern CpfStatus CloseCpf(int cpfId);

        [DllImport("Evmenex.Cpf.dll", EntryPoint = "get_firmware_count", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int GetFirmwareCount(int cpfId);

        /// <summary>
        /// The caller passes a StringBuilder sized to nameSize, which receives the UTF-16 name.
        /// </summary>
        [DllImport("Evmenex.Cpf.dll", EntryPoint = "get_firmware_name", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern CpfStatus GetFirmwareName(int cpfId, int index, int nameSize, StringBuilder name);

        [DllImport("Evmenex.Cpf.dll", EntryPoint = "save_firmware", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern CpfStatus SaveFirmware(int cpfId, int index, string path);

        /// <summary>
        /// The version is returned through the ref double.
        /// </summary>
        [DllImport("Evmenex.Cpf.dll", EntryPoint = "get_firmware_version", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern CpfStatus GetFirmwareVersion(int cpfId, int index, ref double version);
    }
}
