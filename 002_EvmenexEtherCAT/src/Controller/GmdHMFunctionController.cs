/*
 * Shows the homing function-option word for drives that present each bit as a drop-down with two
 * described choices. The word appears as hex text; bit 0 picks how the P30.08 offset is applied.
 * The constructor creates the option view model, installs it on the homing view model, and
 * subscribes to Value changes on the text and on each drop-down. RefreshName fills the labels and
 * choice lists, and RefreshValue fills the text and the selections from the parameter held by the
 * object controller. An edit updates that parameter and downloads it at once, unless the homing
 * view model's EnableValidate is off. Save only stores the text for a later batch download.
 */
using Evmenex.EtherCAT.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Evmenex.EtherCAT.Models;

namespace Evmenex.EtherCAT.Controller
{
    public class GmdHMFunctionController : ViewModelController
    {
        HMViewModel hmvm;

        /// <summary>
        /// 方形回零特殊模式视图模型
        /// </summary>
        GmdHMFunctionOptionViewModel vm;

        /// <summary>
        /// 回零对象服务
        /// </summary>
        HMObjectController objController;

        /// <summary>
        /// 特殊模式配置选项
        /// </summary>
        List<BitOptionParameter> options;

        public GmdHMFunctionController(HMViewModel hmvm, HMObjectController objController)
        {
            this.hmvm = hmvm;
            this.objController = objController;
            vm = new GmdHMFunctionOptionViewModel();
            this.hmvm.FunctionOptionVM = vm;

            String name = "Value";
            // Weak subscriptions filtered to "Value", so setting Name, Options or visibility does
            // not trigger a download.
            PropertyChangedEventManager.AddHandler(vm.FunctionOptionParameter, OnTriggerFunctionOptionParameter, name);
            for (int i = 0; i < vm.FunctionOptions.Count; i++)
            {
                PropertyChangedEventManager.AddHandler(vm.FunctionOptions[i], OnTriggerFunctionOption, name);
            }

            // Shared table whose Value fields GetFunctionOptions overwrites on every call. Entry
            // positions line up with vm.FunctionOptions.
            options = new List<BitOptionParameter> { 
                new BitOptionParameter{ 
                    // Choice 0 stands for the bit clear and choice 1 for the bit set. This matches
                    // the 0/1 that RefreshValue and OnTriggerFunctionOption convert to and from.
                    Bit = 0, 
                    Name = "bit0:",
                    UserOptions = new List<UserOption>()
                    {
                        new UserOption(0,"P30.08回原偏置为原点的坐标，回零完成位置反馈=P30.08"),
                        new UserOption(1,"P30.08回原偏置为找到原点后运动距离，回零完成位置清零"),
                    }
                },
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

            // Called with 0 only for names and choices, which also clears the table's Value
            // fields.
            var opts = GetFunctionOptions(0);
            for (int i = 0; i < vm.FunctionOptions.Count; i++)
            {
                if (i < opts.Count)
                {
                    // Each visible slot gets a fresh collection copied from UserOptions on every
                    // refresh.
                    vm.FunctionOptions[i].Options = new ObservableCollection<UserOption>(opts[i].UserOptions);
                    vm.FunctionOptions[i].Name = opts[i].Name;
                    vm.FunctionOptions[i].IsVisiable = true;
                }
                else
                {
                    // Slots beyond the single table entry are hidden.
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
            // "X4" gives at least four hex digits, e.g. 1 becomes "0x0001"; the 0x prefix makes Save
            // and OnTriggerFunctionOptionParameter read the text back as hex. Setting it raises
            // OnTriggerFunctionOptionParameter.
            vm.FunctionOptionParameter.Value = "0x" + p.Value.ToUInt32().ToString("X4");

            var opts = GetFunctionOptions(p.Value.ToInt32());
            for (int i = 0; i < opts.Count; i++)
            {
                // Convert.ToInt32 turns the bit into 0 or 1, used as the selected choice. For
                // example, 0x0001 selects the second description.
                vm.FunctionOptions[i].Value = Convert.ToInt32(opts[i].Value);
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
                // downloaded back to the drive.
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
            // Starts from the stored word, so only the listed bit positions are passed to SetBit
            // and the others carry over.
            var value = p.Value.ToInt32();

            var opts = GetFunctionOptions(value);
            for (int i = 0; i < vm.FunctionOptions.Count; i++)
            {
                if (i >= opts.Count) break;
                // Convert.ToBoolean treats any nonzero selection as set. For example, stored
                // 0x0003 with choice 0 selected gives 0x0002.
                value = value.SetBit(opts[i].Bit, Convert.ToBoolean(vm.FunctionOptions[i].Value));
            }

            p.Value = new UserValue(value);

            objController.Download(p);
        }

        /// <summary>
        /// Writes GetBit's result for each entry's Bit into the shared table and returns that same
        /// list instance.
        /// </summary>
        List<BitOptionParameter> GetFunctionOptions(int value)
        {
            foreach (var item in options)
            {
                item.Value = value.GetBit(item.Bit);
            }
            return options;
        }
    }
}
