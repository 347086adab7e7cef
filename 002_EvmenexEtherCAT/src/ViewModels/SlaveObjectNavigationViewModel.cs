namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// 所有对象ViewModel
    /// </summary>
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class SlaveObjectNavigationViewModel : ObjectIndexViewModel
    {
        /// <summary>
        /// 对象所属从站
        /// </summary>
        public SlaveViewModel SlaveVM { get; set; }
        /// <summary>
        /// 子节点
        /// </summary>
        public ObjectNavigationViewModel ObjectNavigationVM { get; set; }
    }
}
