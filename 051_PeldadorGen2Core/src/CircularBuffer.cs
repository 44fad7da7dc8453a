using log4net;
using System;
using System.Reflection;

namespace Peldador.Gen2.Core
{
    /// <summary>
    /// Circular buffer implementation.
    /// 
    /// Each push to the back will overwrite the oldest data if the buffer is full.
    /// All push/pop will be thread safe.
    /// </summary>
    internal class CircularBuffer<T>
    {
        static protected readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected readonly int m_size;
        protected readonly T[] m_buffer;
        protected int m_start;
        protected int m_busyCount;
        protected readonly object m_lock = new object();

        internal CircularBuffer(int size)
        {
            m_size = size;
            // A size of zero or less makes the modulo arithmetic below divide by zero or fail on
            // allocation.
            m_buffer = new T[m_size];
            m_start = 0;
            m_busyCount = 0;
            // Defaults to throwing on overrun; clear it to drop the incoming data with a warning
            // instead.
            ThrowOnBufferOverrun = true;
        }

        /// <summary>
        /// Total available space on the buffer.
        /// </summary>
        internal int AvailableSpace
        {
            get
            {
                // C# locks are reentrant, so Insert can read this property while already holding
                // m_lock.
                lock (m_lock)
                {
                    return m_size - m_busyCount;
                }
            }
        }

        /// <summary>
        /// If set to true and there is no space available in the Circular Buffer, InvalidOperationException is thrown.
        /// Otherwise, input data is dropped.
        /// </summary>
        internal bool ThrowOnBufferOverrun { get; set; }

        /// <summary>
        /// Number of elements in the buffer
        /// </summary>
        internal int ElementsCount
        {
            get
            {
                lock (m_lock)
                {
                    return m_busyCount;
                }
            }
        }

        /// <summary>
        /// Clears the buffer
        /// </summary>
        internal void Clear()
        {
            lock (m_lock)
            {
                // Elements are not cleared, so references stay alive until overwritten.
                m_start = 0;
                m_busyCount = 0;
            }
        }

        /// <summary>
        /// Overwrites buffer if ThrowOnBufferOverrun property is set to false.
        /// Otherwise, throws InvalidOperationException
        /// </summary>
        internal virtual void Insert(T[] elements, int count)
        {
            lock (m_lock)
            {
                if (count <= 0 || count > elements.Length)
                {
                    throw new ArgumentOutOfRangeException("count");
                }

                // All-or-nothing: if the whole batch does not fit, none of it is stored, even when
                // part would fit.
                if (count <= this.AvailableSpace)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        // NextLocationAddress depends on m_busyCount, so the increment right after
                        // moves the write position for the next element.
                        m_buffer[this.NextLocationAddress] = elements[i];
                        m_busyCount += 1;
                    }
                    return;
                }
                else
                {
                    if (this.ThrowOnBufferOverrun)
                    {
                        throw new InvalidOperationException("Circular buffer overrun");
                    }
                    else
                    {
                        // Overflowing data is discarded, not written over the oldest elements.
                        m_logger.Warn("Circular buffer overrun: data lost.");
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites buffer if ThrowOnBufferOverrun property is set to false.
        /// Otherwise, throws InvalidOperationException
        /// </summary>
        internal void Insert(T element)
        {
            lock (m_lock)
            {
                if (this.AvailableSpace > 0)
                {
                    m_buffer[this.NextLocationAddress] = element;
                    m_busyCount += 1;
                    return;
                }
                else
                {
                    if (this.ThrowOnBufferOverrun)
                    {
                        throw new InvalidOperationException("Circular buffer overrun");
                    }
                    else
                    {
                        m_logger.Warn("Circular buffer overrun: data lost.");
                    }
                }
            }
        }

        /// <summary>
        /// Get the next element of the buffer
        /// </summary>
        internal T PeekNext()
        {
            lock (m_lock)
            {
                if (m_busyCount == 0)
                {
                    throw new InvalidOperationException("Buffer is empty");
                }
                return m_buffer[m_start];
            }
        }

        /// <summary>
        /// Peek the element at index
        /// If index is out of bounds of the buffer an exception is thrown
        /// </summary>
        internal T PeekAt(int index)
        {
            lock (m_lock)
            {
                // Only the upper bound is checked; a negative index is not caught here.
                if (index >= m_busyCount)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                // With m_size 8, m_start 6 and index 3, this reads slot (6 + 3) % 8 = 1, wrapping
                // past the array end.
                return m_buffer[(m_start + index) % m_size];
            }
        }

        /// <summary>
        /// Peek the next 'count' buffer elements starting from index
        /// </summary>
        internal virtual T[] PeekAt(int index, int count)
        {
            lock (m_lock)
            {
                if (index > m_busyCount)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                // Index equal to m_busyCount is allowed only with count 0, which returns an empty
                // array.
                if (index+count > m_busyCount)
                {
                    throw new ArgumentOutOfRangeException("count");
                }
                T[] tbr = new T[count];
                for (int i = 0; i < count; i++)
                {
                    tbr[i] = m_buffer[(m_start + index + i) % m_size];
                }
                return tbr;
            }
        }

        /// <summary>
        /// Removed and discard count elements from the buffer
        /// </summary>
        internal void Remove(int count = 1)
        {
            lock (m_lock)
            {
                if (count > m_busyCount)
                {
                    throw new ArgumentOutOfRangeException("count");
                }
                // With m_size 8, m_start 7 and count 2, the start becomes (7 + 2) % 8 = 1. Removed
                // slots are not cleared.
                m_start = (m_start + count) % m_size;
                m_busyCount -= count;
            }
        }

        /// <summary>
        /// Data dump - returns a string
        /// </summary>
        internal virtual string Dump()
        {
            lock (m_lock)
            {
                return string.Format("{0} elements in the buffer, {1} locations available", m_busyCount, this.AvailableSpace);
            }
        }

        /// <summary>
        /// Next available location
        /// </summary>
        protected int NextLocationAddress
        {
            get
            {
                // First free slot after the stored elements; with m_size 4, m_start 3 and
                // m_busyCount 2 it is (3 + 2) % 4 = 1. Callers must hold m_lock.
                return (m_start + m_busyCount) % m_size;
            }
        }
    }
}
