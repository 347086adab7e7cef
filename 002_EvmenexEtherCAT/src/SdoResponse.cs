using Evmenex.EtherCAT.Models;
using System;

namespace Evmenex.EtherCAT
{
    /// <summary>
    /// SDO操作响应类
    /// </summary>
    public class SdoResponse
    {
        /// <summary>
        /// Leaves Success false and ErrorCode 0, so GetErrorMessage reports "未知错误(0x00000000)"
        /// until they are set.
        /// </summary>
        public SdoResponse()
        {

        }
        public SdoResponse(int wkc, int errorCode,bool isWin32Error)
        {
            WKC = wkc;
            // Success needs a working counter of exactly 1. A count of 0 and any count above 1
            // both mean failure, and WKC keeps the raw count.
            Success = wkc == 1;
            ErrorCode = errorCode;
            IsWin32Error = isWin32Error;
        }
        /// <summary>
        /// 操作是否成功
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// 错误代码，只有在<seealso cref="Success"/>为false时有效
        /// </summary>
        public int ErrorCode { get; set; }

        public bool IsWin32Error { get; set; }

        public int WKC { get; set; }

        public string GetErrorMessage()
        {
            // Success takes priority even when ErrorCode is nonzero.
            if (Success)
            {
                return "成功";
            }
            // ErrorCode is matched against the SDO abort codes whether or not IsWin32Error is set.
            switch (ErrorCode)
            {
                case 0x05030000:
                    return "位翻转错误(0x05030000)";
                //0504 0000h SDO protocol timeout(SDO协议超时)
                case 0x05040000:
                    return "SDO操作超时(0x05040000)";
                //0504 0001h Client/server command specifier not valid or unknown
                case 0x05040001:
                    return "服务代码无效(0x05040001)";
                //0504 0005h Out of memory (out of mailbox memory)
                //超出内存范围
                case 0x05040005:
                    return "内存溢出(0x05040005)";
                //0601 0000h Unsupported access to an object
                //对象不支持访问
                case 0x06010000:
                    return "对象拒绝访问(0x06010000)";
                //0601 0001h Attempt to read a write only object
                //对象是只写对象，不可读
                case 0x06010001:
                    return "无法读取只写对象(0x06010001)";
                //0601 0002h Attempt to write to a read only object
                //对象是只读对象，不可写
                case 0x06010002:
                    return "无法写入只读对象(0x06010002)";
                //0601 0003h Read or write request to a subindex of a object
                //with write only or read only
                //子索引大小没有，不可写
                case 0x06010003:
                    return "无法写入子索引数量为0的对象(0x06010003)";
                //0602 0000h The object does not exist in the object dictionary
                //对象不存在
                case 0x06020000:
                    return "对象不存在(0x06020000)";
                //0604 0041h Object cannot be mapped to the PDO
                //对象不能映射到PDO上
                case 0x06040041:
                    return "对象不能映射到PDO(0x06040041)";
                //0604 0042h The number and length of the objects to be mapped would exceed the PDO length
                case 0x06040042:
                    return "写入的对象导致PDO长度越界(0x06040042)";
                //0604 0043h General parameter incompatibility reason
                case 0x06040043:
                    return "参数不兼容(0x06040043)";
                //0604 0047h General internal incompatibility - Device incompatiiblity
                case 0x06040047:
                    return "设备不兼容该对象(0x06040047)";
                //0606 0000h Access failed due to an hardware error
                //硬件错误访问失败
                case 0x06060000:
                    return "硬件错误，访问失败(0x06060000)";
                //0607 0010h Data types does not match
                //length of service parameter does not mach与数据类型不符(数据类型的长度不符，不适用于字符串)
                case 0x06070010:
                    return "对象长度不匹配(0x06070010)";
                //0607 0012h Data types does not match
                //length of service parameter too high字符串的长度大于实际字符串长度
                case 0x06070012:
                    return "操作数据超过对象实际长度(0x06070012)";
                //0607 0013h Data types does not match
                //length of service parameter too low字符串的长度小于实际字符串长度
                case 0x06070013:
                    return "操作数据小于对象实际长度(0x06070013)";
                //0609 0011h Subindex does not exist
                //子索引不存在
                case 0x06090011:
                    return "对象子索引不存在(0x06090011)";
                //0609 0030h Value range of parameter exceeded (only for write access)
                case 0x06090030:
                    return "写入的数据越界(0x06090030)";
                //0609 0031h Value of parameter written too high
                case 0x06090031:
                    return "写入的数据大于最大值(0x06090031)";
                //0609 0032h Value of parameter written too low
                case 0x06090032:
                    return "写入的数据小于最小值(0x06090032)";
                case 0x06090036:
                    return "对象最大值小于最小值(0x06090036)";
                case 0x08000000:
                    return "一般错误(0x08000000)";
                case 0x08000020:
                    return "对象无法操作(0x08000020)";
                case 0x08000021:
                    return "控制权原因，对象无法操作(0x08000021)";
                case 0x08000022:
                    return "当前状态下，无法操作该对象(0x08000022)";
                case 0x08000023:
                    return "动态加载对象失败(0x08000023)";
                default:
                    // Other codes print as eight hex digits, so 0x1F gives "未知错误(0x0000001F)".
                    return string.Format("未知错误(0x{0:X8})", ErrorCode);
            }
        }
    }
}
