/*
 * Keeps the most recent frames in a first-in first-out queue. Add drops the oldest frame once the
 * count passes the capacity. Take and TakeAll hand frames out by dequeuing them, so reading also
 * empties the buffer.
 */
using ValnoDor.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValnoDor.DataProvider
{
    public class CameraBuffer
    {
        private Queue<CameraFrame> _buffer;
        private int _capacity = 1000;

        public int Capacity
        {
            get { return _capacity; }
        }

        public CameraBuffer(int capacity)
        {
            _capacity = capacity;
            _buffer = new Queue<CameraFrame>(capacity + 1);
        }

        public void Add(CameraFrame entity)
        {
            _buffer.Enqueue(entity);
            if (_buffer.Count > _capacity)
                _buffer.Dequeue();
        }

        public void Clear()
        {
            _buffer.Clear();
        }

        public IEnumerable<CameraFrame> TakeAll()
        {
            return Take(_buffer.Count);
        }

        /// <summary>
        /// Frames leave the queue only as the caller enumerates. Asking for more frames than are
        /// queued throws once the queue runs empty.
        /// </summary>
        public IEnumerable<CameraFrame> Take(int numberOfSamples = 800)
        {
            for (int i = 0; i < numberOfSamples; ++i)
                yield return _buffer.Dequeue();
        }
    }
}
