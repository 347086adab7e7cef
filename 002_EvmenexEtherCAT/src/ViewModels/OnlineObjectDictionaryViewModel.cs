using System;
using System.Collections.Generic;
using Evmenex.EtherCAT.Models;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// 上传结果
    /// </summary>
    public class UploadStatus
    {
        /// <summary>
        /// 初始化 <see cref="UploadStatus" /> 类的新实例
        /// </summary>
        public UploadStatus()
        {
        }

        /// <summary>
        /// 初始化 <see cref="UploadStatus" /> 类的新实例
        /// </summary>
        /// <param name="number">The number.</param>
        /// <param name="object">The object.</param>
        /// <param name="response">The response.</param>
        public UploadStatus(int number, Models.SlaveObject @object, SdoResponse response)
        {
            // All three values are stored as given, with no null check on the object or the
            // response.
            Number = number;
            Object = @object;
            Response = response;
        }

        /// <summary>
        /// 从站编号
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// 从站对象
        /// </summary>
        public SlaveObject Object { get; set; }

        /// <summary>
        /// SdoResponse
        /// </summary>
        public SdoResponse Response { get; set; }
    }

    /// <summary>
    /// 记录不能恢复的设备集合
    /// </summary>
    public class RestoreResult
    {
        /// <summary>
        /// 初始化 <see cref="RestoreResult" /> 类的新实例
        /// </summary>
        public RestoreResult()
        {
            // The list starts empty, so an empty FailedDevices means no device was recorded as
            // failed.
            FailedDevices = new List<int>();
        }

        /// <summary>
        /// 获取或设置 FailedDevices.
        /// </summary>
        public List<int> FailedDevices { get; set; }
    }
}
