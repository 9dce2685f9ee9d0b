/*
 * Moving average over the last QueueLimit values. With a limit of 3, the inputs 10, 20, 30, 40
 * return 10, 15, 20, 30.
 */
using System.Collections.Generic;

namespace CYRORIO.Plugins.Shared.Summary.Collectors
{
    public class Mean
    {
        public int QueueLimit { get; set; } = 3;
        readonly Queue<double> _buffer = new();

        public Mean(int queueLimit = 3)
        {
            QueueLimit = queueLimit;
        }

        public double Calc(double value)
        {
            _buffer.Enqueue(value);
            // Only one value is removed per call, so lowering QueueLimit shrinks the window by one
            // value per call.
            if (_buffer.Count > QueueLimit)
            {
                _buffer.Dequeue();
            }

            var sum = 0.0;
            foreach (var item in _buffer.ToArray())
            {
                sum += item;
            }

            return sum / _buffer.Count;
        }
    }
}
