/*
 * Keeps the list of objects queued for a download, marks communication objects (index below
 * 0x2000) as allowed or blocked, and hands the actual download and the later parameter save to the
 * parent OnlineObjectDictionaryViewModel. The parent's GetDownloadObject must fill the inherited
 * Objects list and its own object cache before DownloadAsync runs. Download then sets Success and
 * Fail on this instance.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// 对象下载ViewModel
    /// </summary>
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class ObjectDownloadViewModel : ObjectStatusViewModel
    {
        private readonly OnlineObjectDictionaryViewModel parent;

        /// <summary>
        /// 初始化 <see cref="ObjectDownloadViewModel" /> 类的新实例
        /// </summary>
        public ObjectDownloadViewModel(OnlineObjectDictionaryViewModel viewModel)
        {
            // The parent is required because every operation here is delegated to it.
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");
            this.CanDownloadComOd = false;
            parent = viewModel;
        }

        /// <summary>
        /// 通信对象是否允许下载
        /// </summary>
        public bool CanDownloadComOd { get; set; }

        /// <summary>
        /// 下载成功个数
        /// </summary>
        public int Success { get; set; }

        /// <summary>
        /// 下载失败个数
        /// </summary>
        public int Fail { get; set; }

        /// <summary>
        /// CanDownloadComOd is changed时回调
        /// </summary>
        private void OnCanDownloadComOdChanged()
        {
            // PropertyChanged.Fody calls this after CanDownloadComOd changes. Only entries below
            // 0x2000 are relabelled, so objects that already show a download result keep their
            // status.
            foreach (var item in Objects)
            {
                if (item.Item.Index < 0x2000)
                {
                    item.Status = this.CanDownloadComOd ? "待下载" : "禁止下载";
                }
            }
        }

        /// <summary>
        /// 下载勾选参数
        /// </summary>
        public bool DownloadAsync()
        {
            var vm = new OperationProgressViewModel();
            vm.Title = "下载勾选参数";
            // Download reads the object cache that GetDownloadObject built, so that must come
            // first. It calls progress Close when it finishes or is cancelled.
            var task = Task.Run(() => { parent.Download(this, vm, false , this.CanDownloadComOd); });
            Operation.OpeartionProgressDialog(vm);
            // Waits at most one more second after the dialog returns. The result says whether the
            // background task had finished, not what parent.Download returned.
            return task.Wait(1000);
        }

        /// <summary>
        /// 保存选中设备
        /// </summary>
        public void Save()
        {
            // The parent saves only the slaves that received a download request in the last
            // Download call, so calling this first does nothing.
            parent.SaveSelectDevice();
        }
    }
}
