/*
 * Ties the homing and motion settings of one drive axis to object-dictionary entries and moves
 * their values between the device and UserParameter objects. The base constructor registers the
 * shared entries in _parameterMap, and each subclass constructor adds its own limit,
 * function-option and Z-width entries. A parameter is found only if a constructor registered it
 * and the device dictionary holds it. Upload and Download walk the same groups in the same order.
 * Read and Write pick the typed device call from each object's value type.
 */
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using System;
using System.Collections.Generic;

namespace Evmenex.EtherCAT.Controller
{
    /// <summary>
    /// 封装实际值，关联业务层到数据
    /// </summary>
    public abstract class HMObjectController
    {
        /// <summary>
        /// 轴号
        /// </summary>
        protected int _axis;
        /// <summary>
        /// 设备对象
        /// </summary>
        protected EtherCATDevice _device;
        /// <summary>
        /// 参数与索引码的映射
        /// </summary>
        protected Dictionary<UInt32, UserParameter> _parameterMap;
        /// <summary>
        /// 状态位集合
        /// </summary>
        List<BitParameter> _statusFields;
        /// <summary>
        /// 设置-限制类参数
        /// </summary>
        /// <returns></returns>
        public abstract List<UserParameter> GetLimitParameters();
        /// <summary>
        /// 获取功能项，各控制器的管理方式不同，需要重载获取
        /// </summary>
        /// <returns></returns>
        public abstract UserParameter GetFunctionOptionParameter();
        /// <summary>
        /// 获取Z宽度，各控制器的管理方式不同，需要重载获取
        /// </summary>
        /// <returns></returns>
        public abstract UserParameter GetZWidthParameter();
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="device">设备对象</param>
        /// <param name="axis">轴号</param>
        public HMObjectController(EtherCATDevice device, int axis)
        {
            _device = device;
            _axis = axis;
            _parameterMap = new Dictionary<uint, UserParameter>();
            // Status-word bits shown to the user: 10 position reached, 12 homing done, 13 homing
            // error, 11 internal limit, 3 fault. GetStatusFields overwrites these same objects on
            // every call.
            _statusFields = new List<BitParameter>
            {
                new BitParameter{ Bit = 10,Name="位置到达",Value=false},
                new BitParameter{ Bit = 12,Name="回零完成",Value=false},
                new BitParameter{ Bit = 13,Name="回零错误",Value=false},
                new BitParameter{ Bit = 11,Name="内部限制",Value=false},
                new BitParameter{ Bit = 3,Name="故障",Value=false},
            };
            // Each registration is skipped when the device's object dictionary lacks the entry, so
            // the matching getter later returns null for that axis.
            AppendParameter(0x6041, 0x00, axis, "状态字", "");
            AppendParameter(0x6098, 0x00, axis, "回零方法", "-");
            AppendParameter(0x6099, 0x01, axis, "回零高速", "unit/s");
            AppendParameter(0x6099, 0x02, axis, "回零低速", "unit/s");
            AppendParameter(0x609A, 0x00, axis, "加减速度", "unit/s2");
            AppendParameter(0x607C, 0x00, axis, "原点偏移", "unit");
            AppendParameter(0x6085, 0x00, axis, "急停减速度", "unit/s2");
            AppendParameter(0x607F, 0x00, axis, "最大速度限制", "unit/s");
            AppendParameter(0x607E, 0x00, axis, "电机运行方向", "");
        }
        /// <summary>
        /// 从设备信息，及控制参数编码，生成索引码
        /// </summary>
        /// <param name="baseIndex">参数编码</param>
        /// <param name="subIndex">子索引</param>
        /// <param name="axis">轴号</param>
        /// <returns></returns>
        protected uint MakeKey(UInt16 baseIndex, byte subIndex, int axis)
        {
            // The axis offset is the device's per-index axis range times the axis number. With a
            // range of 0x800, axis 1 turns 0x6098 into 0x6898, and axis 0 leaves it as is. The sum
            // is cast to ushort, so a result above 0xFFFF wraps.
            var soe = new SlaveIndex((ushort)(_device.Info.GetAxisRange(baseIndex) * axis + baseIndex), subIndex);
            return soe.GetUintCode();
        }
        /// <summary>
        /// 追加一个参数，将以设备信息的数据类型为准
        /// </summary>
        /// <param name="index">参数编码</param>
        /// <param name="subIndex">子索引</param>
        /// <param name="axis">轴号</param>
        /// <param name="name">名称</param>
        /// <param name="unit">单位</param>
        protected void AppendParameter(UInt16 index, byte subIndex, int axis, string name, string unit)
        {
            // Uses the same index arithmetic as MakeKey; if the two ever differ, GetParameter will
            // not find what was registered here.
            var soe = new SlaveIndex((ushort)(_device.Info.GetAxisRange(index) * axis + index), subIndex);
            var key = soe.GetUintCode();
            if (!_device.Info.ObjectDictionary.ContainsKey(key))
            {
                return;
            }
            var obj = _device.Info.ObjectDictionary[key];
            // Assigned through the indexer, so registering a key twice replaces the earlier entry
            // and resets its value; the value stays 0 until Upload reads the device.
            _parameterMap[key] = new UserParameter
            {
                Index = soe,
                Name = name,
                Unit = unit,
                Object = obj,
                Value = new UserValue(0),
                Remark = obj.ForceType
            };
        }
        /// <summary>
        /// 获取参数，依赖于AppendParameter的实现
        /// </summary>
        /// <param name="baseIndex">参数编码</param>
        /// <param name="subIndex">子索引</param>
        /// <param name="axis">轴号</param>
        /// <returns></returns>
        protected UserParameter GetParameter(UInt16 baseIndex, byte subIndex, int axis)
        {
            // Returns null instead of throwing when the key was never registered, for example when
            // the device lacks the object or no constructor added it.
            var key = MakeKey(baseIndex, subIndex, axis);
            if (_parameterMap.ContainsKey(key))
            {
                return _parameterMap[key];
            }
            return null;
        }
        /// <summary>
        /// 回零状态
        /// </summary>
        /// <returns></returns>
        public virtual UserParameter GetStatusParameter()
        {
            // The status word is registered, but Upload and Download never include it.
            return GetParameter(0x6041, 0x00, _axis);
        }
        /// <summary>
        /// 设置-回零方法
        /// </summary>
        /// <returns></returns>
        public virtual UserParameter GetHomeMethodParameter()
        {
            return GetParameter(0x6098, 0x00, _axis);
        }
        /// <summary>
        /// 设置-运动参数
        /// </summary>
        /// <returns></returns>
        public virtual List<UserParameter> GetMotionParameters()
        {
            // A new list is built on each call, but its items are the shared objects from
            // _parameterMap, so values written into them persist. An item is null when its entry
            // was not registered.
            return new List<UserParameter>
            {
                GetParameter(0x6099, 0x01, _axis),
                GetParameter(0x6099,0x02, _axis),
                GetParameter(0x609A,0x00, _axis),
                GetParameter(0x607C,0x00, _axis),
                GetParameter(0x6085,0x00, _axis),
            };
        }
        /// <summary>
        /// 设置-运动方向
        /// </summary>
        /// <returns></returns>
        public virtual UserParameter GetDirectionParameter()
        {
            // The Rs232 constructors set this entry's Remark; the Gmd controller keeps the
            // object's ForceType there.
            return GetParameter(0x607E, 0x00, _axis);
        }
        /// <summary>
        /// 设置-状态字
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual List<BitParameter> GetStatusFields(int value)
        {
            // Example: value 0x1408 has bits 3, 10 and 12 set, so fault, position reached and
            // homing done become true, while internal limit and homing error become false.
            foreach (var item in _statusFields)
            {
                item.Value = BitOperationExtensions.GetBit(value, item.Bit);
            }
            // The same list instance is returned each time, so a caller holding an earlier result
            // sees it change on the next call.
            return _statusFields;
        }
        /// <summary>
        /// 从设备读取参数，并给上下文赋值
        /// </summary>
        public virtual void Upload()
        {
            //设置-回零方法
            var param = GetHomeMethodParameter();
            // Only the Z-width parameter is null-checked in this sequence; every other getter's
            // result is dereferenced directly.
            param.Value = Read(param.Object);
            //设置-运动参数
            foreach (var item in GetMotionParameters())
            {
                item.Value = Read(item.Object);
            }
            //设置-限制类参数
            foreach (var item in GetLimitParameters())
            {
                item.Value = Read(item.Object);
            }
            //设置-回零方向
            param = GetDirectionParameter();
            param.Value = Read(param.Object);
            //设置-功能项
            param = GetFunctionOptionParameter();
            param.Value = Read(param.Object);
            //读取Z宽度
            param = GetZWidthParameter();
            // Z width is absent for Gmd drives and for open-loop steppers, whose getters return
            // null.
            if (param != null)
            {
                param.Value = Read(param.Object);
            }
        }
        /// <summary>
        /// 下载实际值到设备
        /// </summary>
        public virtual void Download(UserParameter param)
        {
            // Writes a single parameter using the value already stored in it; nothing is read
            // back.
            Write(param.Object, param.Value);
        }
        /// <summary>
        /// 下载实际值到设备
        /// </summary>
        public virtual void Download()
        {
            //设置-回零方法
            var param = GetHomeMethodParameter();
            // Writes in the same group order that Upload reads: homing method, motion, limits,
            // direction, function option, then Z width if present.
            Write(param.Object, param.Value);
            //设置-运动参数
            foreach (var item in GetMotionParameters())
            {
                Write(item.Object, item.Value);
            }
            //设置-限制类参数
            foreach (var item in GetLimitParameters())
            {
                Write(item.Object, item.Value);
            }
            //设置-回零方向
            param = GetDirectionParameter();
            Write(param.Object, param.Value);
            //设置-功能项
            param = GetFunctionOptionParameter();
            Write(param.Object, param.Value);
            //设置-Z宽度
            param = GetZWidthParameter();
            if (param != null)
            {
                Write(param.Object, param.Value);
            }
        }
        /// <summary>
        /// 从设备读取实际值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public UserValue Read(SlaveObject obj)
        {
            UserValue val;
            // The value type decides which typed device read runs. Strings also need the object's
            // length, and any type without a case yields a UserValue of 0 without touching the
            // device.
            var type = Model.GetUserValueType(obj);
            switch (type)
            {
                case UserValueType.String:
                    {
                        _device.ReadString(obj.Index, obj.SubIndex, obj.Length, out string ret);
                        val = new UserValue(ret);
                    }
                    break;
                case UserValueType.Byte:
                    {
                        _device.ReadByte(obj.Index, obj.SubIndex, out byte ret);
                        val = new UserValue(ret);
                    }
                    break;
                case UserValueType.SByte:
                    {
                        _device.ReadSByte(obj.Index, obj.SubIndex, out sbyte ret);
                        val = new UserValue(ret);
                    }
                    break;
                case UserValueType.UShort:
                    {
                        _device.ReadUInt16(obj.Index, obj.SubIndex, out ushort ret);
                        val = new UserValue(ret);
                    }
                    break;
                case UserValueType.Short:
                    {
                        _device.ReadInt16(obj.Index, obj.SubIndex, out short ret);
                        val = new UserValue(ret);
                    }
                    break;
                case UserValueType.Uint:
                    {
                        _device.ReadUInt32(obj.Index, obj.SubIndex, out uint ret);
                        val = new UserValue(ret);
                    }
                    break;
                case UserValueType.Int:
                    {
                        _device.ReadInt32(obj.Index, obj.SubIndex, out int ret);
                        val = new UserValue(ret);
                    }
                    break;
                default:
                    val = new UserValue(0);
                    break;
            }
            return val;
        }
        /// <summary>
        /// 设置实际值到设备
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public void Write(SlaveObject obj, UserValue value)
        {
            // Only the six numeric types are written; String and any other type fall to the
            // default case, and the call returns without a device write.
            var type = Model.GetUserValueType(obj);
            switch (type)
            {
                case UserValueType.Byte:
                    _device.WriteByte(obj.Index, obj.SubIndex, value.ToByte());
                    break;
                case UserValueType.SByte:
                    _device.WriteSByte(obj.Index, obj.SubIndex, value.ToSByte());
                    break;
                case UserValueType.UShort:
                    _device.WriteUInt16(obj.Index, obj.SubIndex, value.ToUInt16());
                    break;
                case UserValueType.Short:
                    _device.WriteInt16(obj.Index, obj.SubIndex, value.ToInt16());
                    break;
                case UserValueType.Uint:
                    _device.WriteUInt32(obj.Index, obj.SubIndex, value.ToUInt32());
                    break;
                case UserValueType.Int:
                    _device.WriteInt32(obj.Index, obj.SubIndex, value.ToInt32());
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 获取边界字符串
        /// </summary>
        /// <param name="obj">对象</param>
        /// <returns></returns>
        public string GetRangeString(SlaveObject obj)
        {
            // Example: an object with Minimum 0 and Maximum 100 gives "[0,100]".
            return $"[{obj.Minimum},{obj.Maximum}]";
        }
        /// <summary>
        /// 获取完整的名称
        /// </summary>
        /// <param name="param">参数</param>
        /// <returns></returns>
        public static string GetFullTitle(UserParameter param)
        {
            // A parameter named 回零方法 at 0x6098, subindex 0, prints "回零方法（6098-00h）：". The subindex
            // is printed in hex too, so 0x0A shows as "0Ah".
            return string.Format("{0}（{1:X4}-{2:X2}h）：", param.Name, param.Index.Index, param.Index.SubIndex);
        }
    }
    /// <summary>
    /// 232伺服的主控制器
    /// </summary>
    public class Rs232ServoHMObjectController : HMObjectController
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="device">设备对象</param>
        /// <param name="axis">轴号</param>
        public Rs232ServoHMObjectController(EtherCATDevice device, int axis)
            : base(device, axis)
        {
            //继承的通用控制字无默认，232伺服需要特殊化
            GetDirectionParameter().Remark = "使能有效";
            //注册轴固定参数
            AppendParameter(0x2539, 0x00, axis, "力矩回零限制", "%");
            // This drive family keeps the homing function option at 0x5012 subindex 4, shared with
            // the stepper controller.
            AppendParameter(0x5012, 0x04, axis, "回零功能选项", "");
            // 0x2661 is the Z-width entry here, as in the Gmd constructor, though the Gmd getter
            // never returns it.
            AppendParameter(0x2661, 0x00, axis, "Z宽度", "ms");
        }
        /// <summary>
        /// 设置-限制类参数
        /// </summary>
        /// <returns></returns>
        public override List<UserParameter> GetLimitParameters()
        {
            // The torque homing limit comes before the maximum velocity limit, and both are read
            // and written in this order.
            return new List<UserParameter>
            {
                GetParameter(0x2539,0x00, _axis),//力矩回零限制
                GetParameter(0x607F,0x00, _axis),//最大速度限制
            };
        }
        /// <summary>
        /// 设置-功能项
        /// </summary>
        /// <returns></returns>
        public override UserParameter GetFunctionOptionParameter()
        {
            // Upload and Download dereference this result without a null check, so the entry must
            // exist in the device dictionary.
            return GetParameter(0x5012, 0x04, _axis);
        }
        /// <summary>
        /// 设置-Z宽度
        /// </summary>
        /// <returns></returns>
        public override UserParameter GetZWidthParameter()
        {
            // Non-null only when the device dictionary holds 0x2661 for this axis.
            return GetParameter(0x2661, 0x00, _axis);
        }
    }
    /// <summary>
    /// 232(42)步进的主控制器
    /// </summary>
    public class Rs232StepperHMObjectController : HMObjectController
    {
        /// <summary>
        /// 是闭环步进
        /// </summary>
        public bool IsClosedLoop { get; }
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="device">设备对象</param>
        /// <param name="axis">轴号</param>
        /// <param name="isClosedLoop">是闭环步进</param>
        public Rs232StepperHMObjectController(EtherCATDevice device, int axis, bool isClosedLoop)
            : base(device, axis)
        {
            //继承的通用控制字无默认，232步进需要特殊化
            GetDirectionParameter().Remark = "使能有效";
            // Set before the registrations below but does not change what gets registered; it only
            // filters what the getters return.
            IsClosedLoop = isClosedLoop;
            //注册轴固定参数
            AppendParameter(0x22EF, 0x00, axis, "堵转脉冲个数", "unit");
            // Stall pulse count and Z width are registered for open-loop and closed-loop steppers
            // alike; the getters decide whether they are used.
            AppendParameter(0x5012, 0x04, axis, "回零功能选项", "");
            AppendParameter(0x22F0, 0x00, axis, "Z宽度", "ms");
        }
        /// <summary>
        /// 设置-限制类参数
        /// </summary>
        /// <returns></returns>
        public override List<UserParameter> GetLimitParameters()
        {
            // Closed loop gives stall pulse count, then maximum velocity; open loop gives maximum
            // velocity only. Example: IsClosedLoop false yields a one-item list.
            var list = new List<UserParameter>();
            if (IsClosedLoop)
            {
                list.Add(GetParameter(0x22EF, 0x00, _axis));
            }
            list.Add(GetParameter(0x607F, 0x00, _axis));
            return list;
        }
        /// <summary>
        /// 设置-功能项
        /// </summary>
        /// <returns></returns>
        public override UserParameter GetFunctionOptionParameter()
        {
            return GetParameter(0x5012, 0x04, _axis);
        }
        /// <summary>
        /// 设置-Z宽度
        /// </summary>
        /// <returns></returns>
        public override UserParameter GetZWidthParameter()
        {
            // An open-loop stepper has no Z width here, so Upload and Download skip it.
            if (!IsClosedLoop)
            {
                return null;
            }
            return GetParameter(0x22F0, 0x00, _axis);
        }
    }
    /// <summary>
    /// Gmd协议EtherCAT伺服的主控制器
    /// </summary>
    public class GmdServoHMObjectController : HMObjectController
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="device">设备对象</param>
        /// <param name="axis">轴号</param>
        public GmdServoHMObjectController(EtherCATDevice device, int axis)
            : base(device, axis)
        {
            // The Gmd controller keeps the torque homing limit and the function option as
            // subindexes 0x0A and 0x10 of 0x2030.
            AppendParameter(0x2030, 0x0A, axis, "力矩回零限制", "%");
            // 0x607F is already registered by the base constructor; this assignment replaces that
            // entry with an identical new one whose value is reset to 0.
            AppendParameter(0x607F, 0x00, axis, "最大速度限制", "unit/s");
            AppendParameter(0x2030, 0x10, axis, "回零功能选项", "-");
            // Registered, but GetZWidthParameter below returns null, so Upload and Download never
            // touch it.
            AppendParameter(0x2661, 0x00, axis, "Z宽度", "ms");
        }
        /// <summary>
        /// 设置-限制类参数
        /// </summary>
        /// <returns></returns>
        public override List<UserParameter> GetLimitParameters()
        {
            return new List<UserParameter>
            {
                GetParameter(0x2030,0x0A, _axis),//力矩回零限制
                GetParameter(0x607F,0x00, _axis),//最大速度限制
            };
        }
        /// <summary>
        /// 设置-功能项
        /// </summary>
        /// <returns></returns>
        public override UserParameter GetFunctionOptionParameter()
        {
            return GetParameter(0x2030, 0x10, _axis);
        }
        /// <summary>
        /// 设置-Z宽度
        /// </summary>
        /// <returns></returns>
        public override UserParameter GetZWidthParameter()
        {
            // Always null, so the Z-width step in Upload and Download is skipped for this
            // controller.
            return null;
        }
    }
}
