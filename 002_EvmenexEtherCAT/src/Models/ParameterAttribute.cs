/*
 * Holds display and parsing flags for a parameter and maps WorkAttribute to one of five fixed text
 * labels stored in an array the constructor fills.
 */
namespace Evmenex.EtherCAT.Models
{
    public class ParameterAttribute
    {
        string[] _workAttrDetail = new string[5];

        public ParameterAttribute()
        {
            _workAttrDetail[0] = "立即有效";
            _workAttrDetail[1] = "断电有效";
            _workAttrDetail[2] = "重新使能有效";
            _workAttrDetail[3] = "停机有效";
            _workAttrDetail[4] = "参数复位有效";
        }

        public bool IsUsed { get; set; } = true;

        public bool IsVisiable { get; set; }

        public System.Globalization.NumberStyles NumberStyle { get; set; }

        public ParameterWorkAttribute WorkAttribute { get; set; }
        public string WorkAttributeText
        {
            get
            {
                // The uint cast turns a negative enum value into a huge number, so negatives and
                // anything from 5 up both give Undefine; -1 becomes 4294967295.
                if ((uint)WorkAttribute >= 5)
                    return "Undefine";
                else
                    return _workAttrDetail[(uint)WorkAttribute];
            }
        }
    }
}
