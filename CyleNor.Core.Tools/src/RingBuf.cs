/*
 * Ring of a fixed number of buffers between one writer and its readers (e.g. the live image: the
 * receiver fills a buffer, the viewers read it). The buffers are put in once through the indexer
 * and used again and again. The writer takes NextWritable, fills it and hands it over with Put;
 * readers take the filled buffers with Get, oldest first. When every buffer holds data not yet
 * read, NextWritable waits up to the write timeout (ms) for a reader to take one; after that the
 * oldest unread buffer is given up and written over, so a slow reader never stops the writer.
 * Get waits until the first buffer has been put; when every buffer has been read it hands out the
 * newest one again, so a second reader of the same data gets it too.
 */
using System;
using System.Threading;

namespace CyleNor.Core.Tools
{
    /// <summary>
    /// Ring buffer of a fixed number of reusable items
    /// </summary>
    /// <typeparam name="T">type of the items</typeparam>
    public class RingBuf<T>
    {
        private readonly T[] _Buffers;

        private readonly int _WriteTimeout;

        private readonly object _Lock = new object();

        /// <summary>
        /// Index of the buffer the writer fills next
        /// </summary>
        private int _WriteIndex;

        /// <summary>
        /// Index of the oldest buffer not yet read
        /// </summary>
        private int _ReadIndex;

        /// <summary>
        /// Number of buffers put and not yet read
        /// </summary>
        private int _Count;

        /// <summary>
        /// Index of the buffer put last, -1 while nothing was put
        /// </summary>
        private int _LastIndex = -1;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_NoOfBuffers">number of buffers in the ring</param>
        /// <param name="p_WriteTimeout">time in ms the writer waits for a free buffer</param>
        public RingBuf(int p_NoOfBuffers, int p_WriteTimeout)
        {
            _Buffers = new T[p_NoOfBuffers];
            _WriteTimeout = p_WriteTimeout;
        }

        /// <summary>
        /// Buffer at the given place of the ring
        /// </summary>
        public T this[int p_Index]
        {
            get
            {
                lock (_Lock)
                {
                    return _Buffers[p_Index];
                }
            }
            set
            {
                lock (_Lock)
                {
                    _Buffers[p_Index] = value;
                }
            }
        }

        /// <summary>
        /// Gives the buffer the writer fills next. When no buffer is free it waits up to the write
        /// timeout for a reader, then gives up the oldest unread buffer.
        /// </summary>
        public T NextWritable()
        {
            lock (_Lock)
            {
                if (_Count == _Buffers.Length)
                {
                    int deadline = Environment.TickCount + _WriteTimeout;
                    int remaining = _WriteTimeout;
                    while (_Count == _Buffers.Length && remaining > 0)
                    {
                        Monitor.Wait(_Lock, remaining);
                        remaining = deadline - Environment.TickCount;
                    }
                    if (_Count == _Buffers.Length)
                    {
                        // no reader took one in time: the oldest unread buffer is lost
                        _ReadIndex = (_ReadIndex + 1) % _Buffers.Length;
                        _Count--;
                    }
                }
                return _Buffers[_WriteIndex];
            }
        }

        /// <summary>
        /// Hands a filled buffer (the one NextWritable gave) over to the readers
        /// </summary>
        /// <param name="p_Item">filled buffer</param>
        public void Put(T p_Item)
        {
            lock (_Lock)
            {
                _Buffers[_WriteIndex] = p_Item;
                _LastIndex = _WriteIndex;
                _WriteIndex = (_WriteIndex + 1) % _Buffers.Length;
                if (_Count == _Buffers.Length)
                {
                    // written over without NextWritable: the oldest unread buffer is lost
                    _ReadIndex = (_ReadIndex + 1) % _Buffers.Length;
                }
                else
                {
                    _Count++;
                }
                Monitor.PulseAll(_Lock);
            }
        }

        /// <summary>
        /// Gives the oldest buffer not yet read, or the newest one again when all were read.
        /// Waits until a buffer has been put.
        /// </summary>
        public T Get()
        {
            lock (_Lock)
            {
                while (_LastIndex < 0)
                {
                    Monitor.Wait(_Lock);
                }
                if (_Count == 0)
                {
                    return _Buffers[_LastIndex];
                }
                T item = _Buffers[_ReadIndex];
                _ReadIndex = (_ReadIndex + 1) % _Buffers.Length;
                _Count--;
                // a buffer is free again: a waiting writer may go on
                Monitor.PulseAll(_Lock);
                return item;
            }
        }
    }
}
