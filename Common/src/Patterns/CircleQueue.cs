/*
 * Thread-safe round-robin sequence. Add appends items under a lock, and each read of Next takes
 * the head item and puts it back at the tail, so after Add(a, b, c) successive reads yield a, b,
 * c, a, b and so on. Reading Next on an empty queue lets Queue.Dequeue throw
 * InvalidOperationException.
 */
using System.Collections.Generic;

namespace Common.Patterns
{ 
    public class CircleQueue<T>
    {
        private object _objQueue = new object();
        private Queue<T> _queue = new Queue<T>();

        /// <summary>
        /// A null array is ignored. Duplicates are kept and each copy comes round once per cycle.
        /// </summary>
        public void Add(params T[] data)
        {
            if (Utility.IsNotNull(data))
            {
                lock (_objQueue)
                {
                    foreach (T t in data)
                    {
                        _queue.Enqueue(t);
                    }
                }
            }
        }

        public void Clear()
        {
            lock (_objQueue)
            {
                _queue.Clear();
            }
        }

        public T Next
        {
            get
            {
                T t;
                lock (_objQueue)
                {
                    t = _queue.Dequeue();
                    _queue.Enqueue(t);
                }
                return t;
            }
        }
    }
}
