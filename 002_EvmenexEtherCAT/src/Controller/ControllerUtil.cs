/*
 * Helpers shared by the tab controllers. Two overloads check a new string value against a slave
 * object's range and show a warning with the bounds when the check fails. GetSlaveInfo finds
 * SlaveInformation by a SlaveData's product code and version, and SwitchToOperational asks the
 * EtherCAT state machine to move a slave from its current status to Operation.
 */
using Evmenex.EtherCAT.Models;
using System;

namespace Evmenex.EtherCAT.Controller
{
    /// <summary>
    /// 选项卡内容控制器的公共操作类。
    /// </summary>
    public static class ControllerUtil
    {
        /// <summary>
        /// 验证新值是否在指定数据字典索引对应对象的取值范围内。
        /// </summary>
        /// <param name="sd">数据器</param>
        /// <param name="newValue">新值</param>
        /// <param name="key">数据字典索引</param>
        /// <returns>
        /// true表示值有效或对象不存在；
        /// false表示值超出取值范围
        /// </returns>
        public static bool Validate(SlaveData sd, string newValue, uint key)
        {
            var si = GetSlaveInfo(sd);
            // A key missing from the slave's dictionary returns true with no range check and no
            // warning.
            if (si.ObjectDictionary.ContainsKey(key))
            {
                if (Model.ValidateValue(si.ObjectDictionary[key], newValue))
                {
                    return true;
                }

                // The message shows the object's bounds. With Minimum 0 and Maximum 100 it reads
                // "请输入 [0,100] 区间的数值".
                Operation.ShowWarning("Node Master Studio", string.Format("请输入 [{0},{1}] 区间的数值", si.ObjectDictionary[key].Minimum, si.ObjectDictionary[key].Maximum));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 验证新值是否可为对象数据字典设值。
        /// </summary>
        /// <param name="obj">从站对象</param>
        /// <param name="newValue">新值</param>
        /// <returns>true表示值有效；false表示值超出取值范围</returns>
        public static bool Validate(this SlaveObject obj, string newValue)
        {
            // Same check as the keyed overload, but without a dictionary lookup, so there is no
            // pass-through for a missing object.
            if (Model.ValidateValue(obj, newValue))
            {
                return true;
            }

            Operation.ShowWarning("Node Master Studio", string.Format("请输入 [{0},{1}] 区间的数值", obj.Minimum, obj.Maximum));
            return false;
        }

        /// <summary>
        /// 获取从站信息。
        /// </summary>
        /// <param name="sd">从站数据器</param>
        /// <returns>从站信息对象</returns>
        /// <exception cref="NullReferenceException">
        /// sd为null
        /// </exception>
        public static SlaveInformation GetSlaveInfo(SlaveData sd)
        {
            var pc = sd.ProductCode;
            var version = sd.Version;
            return SlaveInformationManager.Default.GetInfo(pc, version);
        }

        /// <summary>
        /// 让从站处于operation状态。
        /// </summary>
        /// <param name="number">从站号</param>
        public static void SwitchToOperational(int number)
        {
            // The slave's current status is read from SlaveStatusManager and cast to SlaveStatus,
            // then passed as the starting state with Operation as the target.
            Operation.ETHERCATStateMachine(
                (SlaveStatus)SlaveStatusManager.Default.GetSlaveStatus(number),
                SlaveStatus.Operation, number);
        }
    }
}
