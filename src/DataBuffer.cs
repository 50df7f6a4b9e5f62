/*
 * Buffers doubles added from several threads in a locked first-in, first-out queue and drains them
 * as one array.
 */
using System.Collections.Generic;

namespace Main
{
    // 数据缓冲区，线程安全地存储数据
    public class DataBuffer
    {
        private readonly Queue<double> _dataQueue = new Queue<double>();
        private readonly object _lock = new object();

        // 添加数据
        public void AddData(double value)
        {
            lock (_lock)
            {
                _dataQueue.Enqueue(value);
            }
        }

        // 获取所有数据并清空缓冲区
        public double[] GetDataAndClear()
        {
            lock (_lock)
            {
                var data = _dataQueue.ToArray();
                // Clearing under the same lock as the copy means no value added meanwhile is lost
                // or returned twice.
                _dataQueue.Clear();
                return data;
            }
        }
    }
}
