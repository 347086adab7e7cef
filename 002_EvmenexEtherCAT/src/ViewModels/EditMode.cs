namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// The default value is Text.
    /// </summary>
    public enum EditMode
    {
        /// <summary>
        /// 文本编辑
        /// </summary>
        Text = 0,

        /// <summary>
        /// 选项编辑
        /// </summary>
        Option = 1
    }
}
