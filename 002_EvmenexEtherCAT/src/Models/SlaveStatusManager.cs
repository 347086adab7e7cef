using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Evmenex.EtherCAT.Models
{
    /// <summary>
    /// 从站状态管理器
    /// </summary>
    public class SlaveStatusManager
    {
        #region 门框槛

        /// <summary>
        /// One shared instance, reached through Default.
        /// </summary>
        private static SlaveStatusManager defaultInstance = new SlaveStatusManager();

        private uint timerId;
        /// <summary>
        /// Maps slave number to the last raw state read. Init sets every entry to 0.
        /// </summary>
        private Dictionary<int, int> slaveStatus = new Dictionary<int, int>();

        /// <summary>
        /// 从站状态管理器
        /// </summary>
        protected SlaveStatusManager()
        {
        }

        /// <summary>
        /// Gets the default.
        /// </summary>
        /// <value>The default.</value>
        public static SlaveStatusManager Default => defaultInstance;

        /// <summary>
        /// Gets or sets a value indicating whether the state loop is running.
        /// </summary>
        /// <value><c>true</c> if the state loop is running; otherwise, <c>false</c>.</value>
        public bool IsRunning { get; set; }

        public bool IsReconnecting { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="slaveNumbers">从站号</param>
        public void Init(IEnumerable<int> slaveNumbers)
        {
            // Replaces the previous set of slaves. A number given twice makes Add throw.
            slaveStatus.Clear();
            foreach (var number in slaveNumbers)
            {
                slaveStatus.Add(number, 0);
            }
        }

        /// <summary>
        /// 启动
        /// </summary>
        public void Start()
        {
            // Calling Start twice without Stop throws. Stop needs the timer id from RunStateLoop.
            if (IsRunning)
            {
                throw new InvalidOperationException("状态循环已启动");
            }

            timerId = Evmenex.EtherCAT.Operation.RunStateLoop();
            IsRunning = true;
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            Evmenex.EtherCAT.Operation.StopStateLoop(timerId);

            //防止最后一刻仍然在刷新状态数据
            Thread.Sleep(100);
            IsRunning = false;
        }

        /// <summary>
        /// 刷新状态信息
        /// </summary>
        public void Refresh()
        {
            // Does nothing until Start has run.
            if (!IsRunning)
            {
                return;
            }

            Evmenex.EtherCAT.Operation.RefreshSlaveState();
            // Loops over a copy of the keys because the loop writes values back. Writing to the
            // dictionary while enumerating it directly would throw.
            foreach (var number in slaveStatus.Keys.ToArray())
            {
                if (slaveStatus.ContainsKey(number))
                {
                    var state = Evmenex.EtherCAT.Operation.GetSlaveStatus(number);
                    // A slave moving from state 0 to a positive state sets IsReconnecting. Nothing
                    // here clears it, so the reader must reset it.
                    if (slaveStatus[number] == 0 && state > 0)
                    {
                        IsReconnecting = true;
                    }

                    slaveStatus[number] = state;
                }
            }
        }

        /// <summary>
        /// 是否有掉线的从站
        /// </summary>
        public bool HasOfflineSlave()
        {
            // Stops at the first offline slave and traces only that one.
            foreach (var number in slaveStatus.Keys.ToArray())
            {
                int state = slaveStatus[number];
                if (!Evmenex.EtherCAT.Operation.IsSlaveOnline(state))
                {
                    Trace.TraceInformation("Offline Slave: {0}, Status: {1}", number, state);
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// 有否掉线的子站
        /// </summary>
        /// <param name="slaveNumber">The slave number.</param>
        /// <returns></returns>
        public bool HasOfflineSlave(out int slaveNumber)
        {
            // slaveNumber stays -1 when every slave is online.
            slaveNumber = -1;
            foreach (var number in slaveStatus.Keys.ToArray())
            {
                if (!Evmenex.EtherCAT.Operation.IsSlaveOnline(slaveStatus[number]))
                {
                    slaveNumber = number;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 获取子站状态
        /// </summary>
        /// <param name="slaveNumber">The slave number.</param>
        public int GetSlaveStatus(int slaveNumber)
        {
            // Assumes slaves are numbered 1 to Count. Numbers outside that range return -1.
            if (slaveNumber < 1 || slaveNumber > slaveStatus.Count)
            {
                return -1;
            }
            return slaveStatus[slaveNumber];
        }

        /// <summary>
        /// 是否所有的子站都已OP
        /// </summary>
        /// <param name="onlyOp">是否只允许OP状态.</param>
        public bool AllIsOp(bool onlyOp = false)
        {
            // All returns true when Init was given no slaves.
            return slaveStatus.All(v => Evmenex.EtherCAT.Operation.IsOp(v.Value, onlyOp));
        }

        /// <summary>
        /// Determines whether [is slave online] [the specified slave number].
        /// </summary>
        /// <param name="slaveNumber">The slave number.</param>
        /// <returns>
        ///   <c>true</c> if [is slave online] [the specified slave number]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSlaveOnline(int slaveNumber)
        {
            // A number not passed to Init throws KeyNotFoundException.
            return Evmenex.EtherCAT.Operation.IsSlaveOnline(slaveStatus[slaveNumber]);
        }
        #endregion
    }
}
