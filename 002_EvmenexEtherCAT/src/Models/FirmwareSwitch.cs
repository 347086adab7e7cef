/*
 * Serializable container for a list of FirmwareCondition entries; the constructor starts the list
 * empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace Evmenex.EtherCAT.Models
{
    /// <summary>
    /// 文件开关类
    /// </summary>
    [Serializable()]
    public class FirmwareSwitch
    {
        public FirmwareSwitch()
        {
            Conditions = new List<FirmwareCondition>();
        }

        /// <summary>
        /// 文件列表
        /// </summary>
        public List<FirmwareCondition> Conditions { get; set; }
    }
}
