using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace AltaLor.Isl
{
    /// <summary>
    /// Collects raw bytes, pulls out framed messages and raises valid or invalid message events. It
    /// sends with a CRC encoder.
    /// </summary>
    public abstract class IslPort
    {

        public event EventHandler<ValidMessageReceivedEventArgs> ValidMessageReceived;
        public event EventHandler<InvalidMessageReceivedEventArgs> InvalidMessageReceived;

        public bool AutoProcessRxBuffer { get; set; } = false;

        internal AslEncoder _encoder = new AslEncoder(true);

        public IslPort()
        {
            // Reads and writes go through the synchronised wrapper so receive callbacks and
            // parsing can share the buffer.
            _syncRxBuffer = Stream.Synchronized(_rxBuffer);
        }

        protected void ResetRxBuffer()
        {
            _syncRxBuffer.SetLength(0);
        }

        protected Stream _syncRxBuffer;
        protected MemoryStream _rxBuffer = new MemoryStream();
        protected int _rxStateCounter = 0;

        /// <summary>
        /// Moves Position one byte at a time until Prefix starts there. If no prefix is found,
        /// Position is put back where it was.
        /// </summary>
        private bool GoToNextStartOffset()
        {
            if (_syncRxBuffer.Length < AslEncoder.Prefix.Length)
                return false;

            var startPos = _syncRxBuffer.Position;
            while (_syncRxBuffer.RemainingBytes() >= AslEncoder.Prefix.Length)
            {
                //Get window of stream data (sliding window)
                var buffer = new byte[AslEncoder.Prefix.Length];
                _syncRxBuffer.Read(buffer, 0, AslEncoder.Prefix.Length);

                //Determine if the retreived window matches the start sequence
                if (buffer.SequenceEqual(AslEncoder.Prefix))
                {
                    //Found correct start, roll back window to first element and return success
                    _syncRxBuffer.Seek(-1 * AslEncoder.Prefix.Length, SeekOrigin.Current);
                    return true;
                }
                else
                {
                    //Reset stream position to 1 output after the start (for sliding window)
                    _syncRxBuffer.Seek(-1 * AslEncoder.Prefix.Length + 1, SeekOrigin.Current);
                }
            }

            //End of stream, return failure and reset stream position to original
            _syncRxBuffer.Seek(startPos, SeekOrigin.Begin);
            return false;
        }

        private bool IsSuffixEscaped(long outerPos, long startPos)
        {
            long count = 0;
            for (long pos = outerPos - 1; pos >= startPos + AslEncoder.Prefix.Length; pos--)
            {
                this._syncRxBuffer.Seek(pos, SeekOrigin.Begin);
                if (this._syncRxBuffer.ReadByte() != AslEncoder.Suffix[0])
                    break;
                count++;
            }
            return count % 2 == 1;
        }

        /// <summary>
        /// Finds a suffix with at least two CRC bytes after it. It returns the frame length from
        /// startPos and leaves Position at startPos, or returns -1.
        /// </summary>
        private long GetEndOffset(out long startPos)
        {
            startPos = this._syncRxBuffer.Position;
            while (this._syncRxBuffer.RemainingBytes() >= AslEncoder.Suffix.Length + 2)
            {
                //Check for End Sequence
                byte[] buffer = new byte[AslEncoder.Suffix.Length];
                this._syncRxBuffer.Read(buffer);

                if (buffer.SequenceEqual(AslEncoder.Suffix))
                {
                    //Check for special case where overlapping prefix and suffix
                    //have DLE_BYTE inbetween, in which case only the first byte is skipped.
                    var outerPos = this._syncRxBuffer.Position - AslEncoder.Suffix.Length;
                    this._syncRxBuffer.Seek(outerPos - 1, SeekOrigin.Begin);
                    buffer = new byte[AslEncoder.Suffix.Length + 1];
                    this._syncRxBuffer.Read(buffer);

                    // An odd run of DLE before DLE ETX is an escaped DLE followed by data, not a
                    // suffix, so the search carries on.
                    if (IsSuffixEscaped(outerPos, startPos))
                    {
                        //Only need to worry about 1st DLE_BYTE since both still encoded as double
                        //Start from where I failed on the next search (+1)
                        this._syncRxBuffer.Seek(outerPos + 1, SeekOrigin.Begin);
                        continue;
                    }
                    else
                    {
                        //Move back to outer position
                        this._syncRxBuffer.Seek(outerPos - 1, SeekOrigin.Begin);
                        //Step past the suffix, ensure there were enough bytes for it and the CRC
                        if (this._syncRxBuffer.RemainingBytes() >= AslEncoder.Suffix.Length + 2 + 1)
                        {
                            this._syncRxBuffer.Read(buffer, 0, 3);
                        }

                        //Check there's at least 2 more bytes for CRC
                        if (this._syncRxBuffer.RemainingBytes() >= 2)
                        {
                            //Found End of packet, calculate length of packet and return length
                            long len = this._syncRxBuffer.Position - startPos + 2;

                            //Return stream to original position 
                            this._syncRxBuffer.Seek(startPos, SeekOrigin.Begin);
                            return len;
                        }
                        else
                        {
                            //Return stream to original position 
                            this._syncRxBuffer.Seek(startPos, SeekOrigin.Begin);
                            return -1;
                        }
                    }
                }
                else
                {
                    //Ceil search point at end value, or acts as a sliding context window
                    this._syncRxBuffer.Seek(-1 * AslEncoder.Suffix.Length + 1, SeekOrigin.Current);
                }
            }

            // Position is not reset on this path. The caller seeks back to startPos.
            return -1;
        }

        /// <summary>
        /// Pulls every complete frame currently buffered. A partial frame is left for the next
        /// call. It always returns false.
        /// </summary>
        public virtual bool ProcessRxBuffer()
        {
            while (this._syncRxBuffer.RemainingBytes() >= AslEncoder.Prefix.Length)
            {
                //Go to next valid start (if found)
                if (!this.GoToNextStartOffset())
                    break;

                //Go to next valid end after start
                long endPos;
                long length = this.GetEndOffset(out endPos);
                //Find end position or revert to start of seek
                if (length == -1)
                {
                    this._syncRxBuffer.Seek(endPos, SeekOrigin.Begin);
                    return false;
                }

                //Get bytes and process
                var rxbuffer = new byte[length];
                this._syncRxBuffer.Read(rxbuffer);

                //Flush Buffer here if needed (expensive operation)
                //If bytes processed in a block, then the synch isn't safe
                this._syncRxBuffer.FlushConsumed();

                //Generate Array for next stage
                IEnumerable<byte> decodedData = _encoder.Decode(rxbuffer);

                if (decodedData.Count() == 0)
                {
                    //Invalid Message (CRC failed or corrupt data)
                    InvalidMessageReceived?.Invoke(this, new InvalidMessageReceivedEventArgs(rxbuffer));

                    continue;
                }

                // The first decoded byte is the message type. The rest is the payload.
                var type = (MessageType)decodedData.First();

                ValidMessageReceived?.Invoke(this, new ValidMessageReceivedEventArgs(type, decodedData.Skip(1).ToArray()));
            }

            return false;
        }

        protected enum RxBufferState
        {
            WaitingForPrefix,
            WaitingForSuffix,
            WaitingForCrc
        }

        protected abstract void TransmitRaw(byte[] array);

        protected virtual void TransmitRaw(IEnumerable<byte> data)
        {
            TransmitRaw(data.ToArray());
        }

        protected virtual void TransmitRaw(byte data)
        {
            byte[] tmp = new byte[] { data };
            TransmitRaw(tmp);
        }

        /// <summary>
        /// The message type byte is prepended before encoding, so it falls under both the escaping
        /// and the CRC.
        /// </summary>
        public virtual void TransmitBytes(byte[] data, MessageType msgType = MessageType.Unknown)
        {
            //Add message type
            var toSend = new List<byte>();
            toSend.Add((byte)msgType);
            toSend.AddRange(data);
            var encodedData = this._encoder.Encode(toSend);

            TransmitRaw(encodedData);
        }

    }
}
