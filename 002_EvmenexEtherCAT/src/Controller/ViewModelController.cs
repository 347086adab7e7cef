namespace Evmenex.EtherCAT.Controller
{
    ///<summary>
    /// 数据器基类，分离视图中的数据绑定器。
    /// </summary>
    public abstract class ViewModelController
    {
        /// <summary>
        /// Does nothing; subclasses implement Save, RefreshName and RefreshValue, which no base
        /// logic calls.
        /// </summary>
        public ViewModelController()
        {
        }

        ///<summary>
        /// 保存设备参数。
        /// </summary>
        public abstract void Save();

        /// <summary>
        /// 重命名设备。
        /// </summary>
        public abstract void RefreshName();

        /// <summary>
        /// 刷新当前控制器显示的数据。
        /// </summary>
        public abstract void RefreshValue();
    }
}
