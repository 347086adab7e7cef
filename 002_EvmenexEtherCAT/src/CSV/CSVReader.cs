using System;

namespace Evmenex.EtherCAT.CSV
{
    /// <summary>
    /// 封装一行CSV数据，提供类型转换
    /// </summary>
    public class CSVRow
    {
        string[] _arr;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="arr">实际数据</param>
        public CSVRow(string[] arr)
        {
            _arr = arr;
        }
        /// <summary>
        /// 获取字符串形式的数据
        /// </summary>
        /// <param name="index">下标</param>
        /// <returns></returns>
        public string GetField(int index)
        {
            // An index out of range gives an empty string instead of throwing, so a short row
            // reads as blanks.
            if (index >= _arr.Length || index < 0)
            {
                return string.Empty;
            }
            return _arr[index];
        }
        /// <summary>
        /// 获取指定类型的数据
        /// </summary>
        /// <typeparam name="T">类型参数</typeparam>
        /// <param name="index">下标</param>
        /// <param name="converter">类型转义</param>
        /// <returns></returns>
        public T GetField<T>(int index, Converter<string, T> converter)
        {
            if (index >= _arr.Length || index < 0)
            {
                return default(T);
            }
            // Reached only for an index in range; out of range returns default(T), such as 0 for
            // int, without calling the converter. Exceptions from the converter propagate.
            return converter(_arr[index]);
        }
    }
    /// <summary>
    /// CSV行解析
    /// </summary>
    public sealed class CSVParser
    {
        /// <summary>
        /// 解析一行CSV数据
        /// </summary>
        /// <param name="line">原数据</param>
        /// <param name="separator">分隔符</param>
        /// <returns></returns>
        public static CSVRow Parse(string line, char separator = ',')
        {
            // Every separator splits, even one inside quotes. "a,,b" gives "a", "" and "b". line
            // must not be null.
            return new CSVRow(line.Split(separator));
        }
    }
}
