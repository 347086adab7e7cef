/*
 * Builds the "all objects" navigation node for one slave and gives it three category children.
 * Communication objects get an index set view model, and manufacturer and 402 objects each get an
 * axis index view model. Each child has only its title set here.
 */
namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// 具体从站的对象导航，分为通信对象、厂商对象和402对象
    /// </summary>
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class ObjectNavigationViewModel : ObjectIndexViewModel
    {
        /// <summary>
        /// 初始化 <see cref="ObjectNavigationViewModel" /> 类的新实例
        /// </summary>
        public ObjectNavigationViewModel()
        {
            Title = "所有对象";

            // Only the communication category uses a different view model type from the other two.
            通信对象VM = new ObjectIndexSetViewModel();
            通信对象VM.Title = "通信对象";

            厂商对象VM = new AxisIndexViewModel();
            厂商对象VM.Title = "厂商对象";
            _402对象VM = new AxisIndexViewModel();
            _402对象VM.Title = "402对象";
        }

        /// <summary>
        /// 选中类别为“通信对象”的对象实例
        /// </summary>
        public ObjectIndexSetViewModel 通信对象VM { get; set; }

        /// <summary>
        /// 选中类别为“厂商对象”的对象实例
        /// </summary>
        public AxisIndexViewModel 厂商对象VM { get; set; }

        /// <summary>
        /// 选中类别为“402对象”的对象实例
        /// </summary>
        public AxisIndexViewModel _402对象VM { get; set; }
    }
}
