/*
 * Contract for a reversible byte transform in which Decode undoes Encode.
 */
using System.Collections.Generic;

namespace AltaLor.Isl
{
    interface IByteEncoder
    {
        IEnumerable<byte> Encode(IEnumerable<byte> input);

        IEnumerable<byte> Decode(IEnumerable<byte> input);
    }
}
