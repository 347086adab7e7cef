/*
 * Runs actions on the UI thread through the Dispatcher given to Initialize: Invoke runs them
 * synchronously and BegingInvoke queues them. Until Initialize is called, both run the action at
 * once on the calling thread, so BegingInvoke also blocks until the action ends.
 */
using System;
using System.Windows.Threading;

namespace Evmenex.EtherCAT
{
    /// <summary>
    /// 在界面线程上执行操作；初始化之前在调用线程上执行
    /// </summary>
    public static class ViewDispatcher
    {
        private static Action<Action> invoke;
        private static Action<Action> beginInvoke;

        /// <summary>
        /// 初始化界面线程的调度器
        /// </summary>
        public static void Initialize(Dispatcher dispatcher)
        {
            invoke = action => dispatcher.Invoke(action);
            beginInvoke = action => dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// 同步执行，返回时操作已完成
        /// </summary>
        public static void Invoke(Action action)
        {
            (invoke ?? (a => a()))(action);
        }

        /// <summary>
        /// 异步执行
        /// </summary>
        public static void BegingInvoke(Action action)
        {
            (beginInvoke ?? (a => a()))(action);
        }
    }
}
