/*
 * Event data for received frames: the valid form carries the message type and its payload bytes,
 * and the invalid form carries the raw frame that failed decoding.
 */
using System;

namespace AltaLor.Isl
{
    public class ValidMessageReceivedEventArgs : EventArgs
    {
        public MessageType MessageType { get; }
        public byte[] Data { get; }

        public ValidMessageReceivedEventArgs(MessageType type, byte[] data)
        {
            this.MessageType = type;
            Data = data;
        }
    }

    public class InvalidMessageReceivedEventArgs : EventArgs
    {
        public byte[] RawData { get; }

        public InvalidMessageReceivedEventArgs(byte[] rawData)
        {
            RawData = rawData;
        }
    }
}
