/*
 * Returns the embedded ECHoming.csv as text, opening a new resource stream on every access. A
 * missing resource gives a null stream, on which the StreamReader constructor throws.
 */
using System.IO;

namespace Evmenex.EtherCAT.Properties
{
    /// <summary>
    /// 嵌入的资源
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// 回零方式列表（ECHoming.csv）
        /// </summary>
        public static string ECHoming
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Evmenex.EtherCAT.Properties.ECHoming.csv"))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
