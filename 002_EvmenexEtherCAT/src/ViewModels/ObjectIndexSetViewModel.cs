/*
 * An ObjectIndexViewModel that also holds a collection of child entries. DependsOn raises
 * IndexCollection's change notification whenever any of the listed inherited properties changes.
 */
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using PropertyChanged;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Evmenex.EtherCAT.ViewModels
{
    [AddINotifyPropertyChangedInterface]
    public class ObjectIndexSetViewModel : ObjectIndexViewModel
    {
        /// <summary>
        /// 集合类型的对象字典
        /// </summary>
        [DependsOn("Index", "Name", "TypeName", "MaxValue", "MinValue", "DefaultValue", "SDODetails")]
        public ObservableCollection<ObjectIndexViewModel> IndexCollection { get; set; }
    }
}
