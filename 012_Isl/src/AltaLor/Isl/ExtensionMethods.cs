/*
 * Helpers for a stream used as a receive buffer: it is read from the front and appended at the
 * back, and the bytes already read can be dropped.
 */
using System.IO;
using System.Linq;

namespace AltaLor.Isl
{
    internal static class ExtensionMethods
    {
        public static int RemainingBytes(this Stream s)
        {
            return (int)(s.Length - s.Position);
        }

        /// <summary>
        /// Moves the unread bytes to the start and cuts off the rest, leaving position 0; with 10
        /// bytes at position 7, 3 bytes remain.
        /// </summary>
        public static void FlushConsumed(this Stream s)
        {
            byte[] remaining = new byte[RemainingBytes(s)];
            s.Read(remaining);
            s.SetLength(0);
            s.Write(remaining);
            s.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Restoring the position lets reading continue where it stopped.
        /// </summary>
        public static void Append(this Stream s, byte[] data)
        {
            var position = s.Position;
            s.Seek(0, SeekOrigin.End);
            s.Write(data);
            s.Seek(position, SeekOrigin.Begin);
        }

        public static void Append(this Stream s, byte[] data, int count)
        {
            s.Append(data.Take(count).ToArray());
        }
    }
}
