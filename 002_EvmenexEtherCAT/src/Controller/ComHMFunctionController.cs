/*
 * Shows the homing function-option word of the current drive two ways: as hex text and as seven
 * checkboxes, one per bit. Edits in either form are written back to the drive. The constructor
 * creates the option view model, installs it on the homing view model, and subscribes to Value
 * changes on the text field and on each checkbox. RefreshName labels the checkboxes from the bit
 * table, and RefreshValue fills the text and the checkboxes from the parameter held by the object
 * controller. An edit updates that parameter and downloads it straight away, unless the homing
 * view model's EnableValidate is off. Save only stores the text for a later batch download.
 */
using Evmenex.EtherCAT.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Evmenex.EtherCAT.Models;

namespace Evmenex.EtherCAT.Controller
{
    public class ComHMFunctionController : ViewModelController
    {
        /// <summary>
        /// Bit table shared by every GetFunctionOptions call, which overwrites each entry's Value,
        /// so the list only reflects the most recent call.
        /// </summary>
        List<BitParameter> _options;

        /// <summary>
		/// 回零特殊模式视图模型
		/// </summary>
        ComHMFunctionOptionViewModel vm;

        /// <summary>
		/// 回零视图模型
		/// </summary>
        HMViewModel hmvm;

        /// <summary>
        /// 回零对象服务
        /// </summary>
        HMObjectController objController;

        public ComHMFunctionController(HMViewModel hmvm, HMObjectController objController)
        {
            this.hmvm = hmvm;
            this.objController = objController;
            vm = new ComHMFunctionOptionViewModel();
            this.hmvm.FunctionOptionVM = vm;

            String name = "Value";
            // Weak subscriptions filtered to the "Value" property, so changes to Name, Unit or
            // visibility never trigger a download.
            PropertyChangedEventManager.AddHandler(vm.FunctionOptionParameter, OnTriggerFunctionOptionParameter, name);
            for (int i = 0; i < vm.FunctionOptions.Count; i++)
            {
                PropertyChangedEventManager.AddHandler(vm.FunctionOptions[i], OnTriggerFunctionOption, name);
            }

            // Entries line up with vm.FunctionOptions by position, and each entry's Bit is the bit
            // of the option word that this checkbox slot controls.
            _options = new List<BitParameter>()
            {
                new BitParameter() { Bit = 0, Name = "检测无效信号"                 ,Value = false},
                new BitParameter() { Bit = 1, Name = "回零完成时回拉"               ,Value = false},
                new BitParameter() { Bit = 2, Name = "原点偏移选项"                 ,Value = false},
                new BitParameter() { Bit = 3, Name = "原点偏移极性"                 ,Value = false},
                new BitParameter() { Bit = 4, Name = "高低速切换信号补偿"           ,Value = false},
                new BitParameter() { Bit = 5, Name = "原点完成减速停止"             ,Value = false},
                new BitParameter() { Bit = 6, Name = "限位作为反转信号减速选项"     ,Value = false},
            };
        }

        /// <summary>
		/// 保存
		/// </summary>
        public override void Save()
        {
            // Only stores the hex text in the parameter; it reaches the drive when the caller
            // downloads all parameters.
            objController.GetFunctionOptionParameter().Value
                = new UserValue(vm.FunctionOptionParameter.Value);
        }

        /// <summary>
        /// 刷新标题名称
        /// </summary>
        public override void RefreshName()
        {
            var p = objController.GetFunctionOptionParameter();
            vm.FunctionOptionParameter.Name = HMObjectController.GetFullTitle(p);
            vm.FunctionOptionParameter.Unit = p.Unit;

            // Called with 0 only to get the names, which also clears every entry's Value in the
            // shared table.
            var options = GetFunctionOptions(0);
            for (int i = 0; i < vm.FunctionOptions.Count; i++)
            {
                // Checkbox slots beyond the seven table entries are hidden.
                if (i < options.Count)
                {
                    vm.FunctionOptions[i].Name = options[i].Name;
                    vm.FunctionOptions[i].IsVisiable = true;
                }
                else
                {
                    vm.FunctionOptions[i].IsVisiable = false;
                }
            }
        }
        /// <summary>
		/// 刷新当前值
		/// </summary>
        public override void RefreshValue()
        {
            var p = objController.GetFunctionOptionParameter();
            // "X4" pads to at least four hex digits, e.g. 37 becomes "0x0025"; the 0x prefix makes
            // Save and OnTriggerFunctionOptionParameter read the text back as hex. Setting this
            // raises OnTriggerFunctionOptionParameter.
            vm.FunctionOptionParameter.Value = "0x" + p.Value.ToUInt32().ToString("X4");

            // Splits the same word into bits. For example, 0x25 (37) has bits 0, 2 and 5 set, so
            // checkboxes 0, 2 and 5 are ticked and the others cleared.
            var options = GetFunctionOptions(p.Value.ToInt32());
            for (int i = 0; i < options.Count; i++)
            {
                vm.FunctionOptions[i].Value = options[i].Value;
            }
        }

        /// <summary>
        /// 监听参数是否更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnTriggerFunctionOptionParameter(Object sender, PropertyChangedEventArgs e)
        {
            /** 如果禁用参数更新状态，那么返回 */
            if (!hmvm.EnableValidate)
            {
                // While values are being loaded the flag is off, so loaded values are not
                // downloaded straight back to the drive.
                return;
            }

            UserParameter p = objController.GetFunctionOptionParameter();
            p.Value = new UserValue(vm.FunctionOptionParameter.Value);

            // Downloads only this one parameter, immediately.
            objController.Download(p);
        }

        void OnTriggerFunctionOption(Object sender, PropertyChangedEventArgs e)
        {
            if (!hmvm.EnableValidate)
            {
                return;
            }

            UserParameter p = objController.GetFunctionOptionParameter();
            // Starts from the word stored in the parameter and passes only the seven listed
            // positions to SetBit, so the other bits of the stored word are carried over.
            var value = p.Value.ToInt32();

            var options = GetFunctionOptions(value);
            for (int i = 0; i < vm.FunctionOptions.Count; i++)
            {
                if (i >= options.Count) break;
                // Rebuilds every listed bit from its checkbox, not only the one that changed. For
                // example, stored 0x25 with checkbox 1 newly ticked gives 0x27.
                value = value.SetBit(options[i].Bit, vm.FunctionOptions[i].Value);
            }

            p.Value = new UserValue(value);

            objController.Download(p);
        }

        /// <summary>
        /// Writes GetBit's result for each entry's Bit into the shared table and returns that same
        /// list instance.
        /// </summary>
        List<BitParameter> GetFunctionOptions(int value)
        {
            foreach (var item in _options)
            {
                item.Value = value.GetBit(item.Bit);
            }
            return _options;
        }
    }
}
