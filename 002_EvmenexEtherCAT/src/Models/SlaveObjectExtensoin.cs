namespace Evmenex.EtherCAT.Models
{
    /// <summary>
    /// 数据扩展
    /// </summary>
    public static class SlaveObjectExtensoin
    {
        /// <summary>
        /// Determines whether this instance is com.
        /// </summary>
        /// <param name="so">The so.</param>
        /// <returns>
        ///   <c>true</c> if the specified so is com; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsCom(this SlaveObject so)
        {
            // The three checks split all indices without overlap: below 0x2000, 0x2000–0x5FFF, and
            // 0x6000 and up. Example: 0x1018 is com, 0x2000 is fac, 0x6041 is 402.
            return so.Index < 0x2000;
        }

        /// <summary>
        /// Determines whether this instance is fac.
        /// </summary>
        /// <param name="so">The so.</param>
        /// <returns>
        ///   <c>true</c> if the specified so is fac; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsFac(this SlaveObject so)
        {
            return so.Index < 0x6000 && !(so.Index < 0x2000);
        }

        /// <summary>
        /// Determines whether this instance is 402.
        /// </summary>
        /// <param name="so">The so.</param>
        /// <returns>
        ///   <c>true</c> if the specified so is 402; otherwise, <c>false</c>.
        /// </returns>
        public static bool Is402(this SlaveObject so)
        {
            return so.Index >= 0x6000;
        }
    }
}
