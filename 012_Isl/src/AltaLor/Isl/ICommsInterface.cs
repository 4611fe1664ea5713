/*
 * Defines a link that is opened and closed, sends raw byte arrays tagged with a message kind, and
 * reports what arrives through events that split received messages into valid and invalid ones;
 * Dispose comes from IDisposable.
 */
using System;

namespace AltaLor.Isl
{
    public interface ICommsInterface : IDisposable
    {
        void Open();
        void Close();

        /// <summary>
        /// When no kind is given, the bytes are sent tagged as Unknown.
        /// </summary>
        void TransmitBytes(byte[] data, MessageType msgType = MessageType.Unknown);

        bool IsOpen { get; }

        event EventHandler Opened;
        event EventHandler Closed;

        event EventHandler<ValidMessageReceivedEventArgs> ValidMessageReceived;
        event EventHandler<InvalidMessageReceivedEventArgs> InvalidMessageReceived;

    }

    public enum MessageType
    {
        Unknown = 0,
        LungData = 1,
        LungStatus = 2,
        LungSimpleCommand = 3,
        LungUpdateModel = 4,
        LungSetOptions = 5,
        LungNvm = 6
    }
}
