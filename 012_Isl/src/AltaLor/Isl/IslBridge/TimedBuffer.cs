/*
 * Collects bytes and hands them out in batches through an event, either when the buffer grows past
 * a size limit or when no byte has arrived for a set time. Each Enqueue appends under a lock,
 * checks the size, then restarts a one-shot timer. Both paths end in BufferRelease, which copies
 * and empties the buffer under the same lock and raises the event after leaving it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace AltaLor.Isl.IslBridge
{
    class TimedBuffer
    {
        public class TimedBufferReleaseEventArgs : EventArgs
        {
            public byte[] Data { get; private set; }

            public TimedBufferReleaseEventArgs(byte[] data)
            {
                Data = new byte[data.Length];
                Array.Copy(data, Data, data.Length);
            }
        }

        MemoryStream _buffer;

        readonly object _bufferLock = new object();

        Timer _releaseTimer;

        public event EventHandler<TimedBufferReleaseEventArgs> OnBufferRelease;

        public int MaxSize { get; protected set; }
        public int Timeout { get; protected set; }

        public TimedBuffer(int maxSize, int timeout)
        {
            MaxSize = maxSize;
            Timeout = timeout;

            _buffer = new MemoryStream();
        }

        public void Enqueue(IEnumerable<byte> data)
        {
            foreach (byte b in data)
            {
                Enqueue(b);
            }
        }

        public void Enqueue(byte data)
        {
            lock (_bufferLock)
            {
                _buffer.WriteByte(data);
            }

            // A release happens once the length exceeds MaxSize, so with MaxSize 4 the fifth byte
            // releases a batch of five.
            if (_buffer.Length > MaxSize)
            {
                BufferRelease();
            }

            // Replacing the timer on every byte makes Timeout measure the idle time since the last
            // byte, not the time since the first.
            if (_releaseTimer != null)
            {
                _releaseTimer.Dispose();
            }

            _releaseTimer = new Timer(ReleaseTimerCallback, null, Timeout, System.Threading.Timeout.Infinite);
        }

        void ReleaseTimerCallback(object stateInfo)
        {
            BufferRelease();
        }

        void BufferRelease()
        {
            byte[] data;

            lock (_bufferLock)
            {
                data = _buffer.ToArray();

                _buffer.Seek(0, SeekOrigin.Begin);
                _buffer.SetLength(0);
            }

            OnBufferRelease?.Invoke(this, new TimedBufferReleaseEventArgs(data));
        }
    }
}
