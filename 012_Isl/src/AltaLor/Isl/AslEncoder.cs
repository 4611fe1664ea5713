/*
 * Frames byte messages for a serial link and unframes them. Encode writes the prefix, then the
 * payload with each DLE byte doubled, then the suffix, then two check bytes. The check bytes are
 * the CRC of the unescaped payload when UseCRC is set, otherwise two zeros. Decode reverses this
 * and signals every failure by returning an empty sequence, so an empty payload and a rejected
 * frame look the same. Both directions share the CRC routine and the UseCRC flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AltaLor.Isl
{
    public class AslEncoder : IByteEncoder
    {
        public static readonly byte[] Prefix = new byte[] {DEL_BYTE, DLE_BYTE, STX_BYTE};

        public static readonly byte[] Suffix = new byte[] {DLE_BYTE, ETX_BYTE };

        public const byte DEL_BYTE = 255;
        public const byte DLE_BYTE = 144;
        public const byte STX_BYTE = 130;
        public const byte ETX_BYTE = 131;

        public const int CRCLength = 2; //bytes

        public bool UseCRC { get; set; } = false;

        /// <summary>
        /// Computes the CCITT CRC one byte at a time by shifting and XOR-ing, starting from 0xFFFF
        /// with no final XOR; an empty input returns 0xFFFF.
        /// </summary>
        ushort CalcCRC16CCITT(IEnumerable<byte> inputData)
        {

            var buffer = inputData.ToArray();

            ushort crc = 0xFFFF;        /* Standard CCITT_CRC Presetting */
            int len = buffer.Length;
            byte da;
            int bufindex = 0;

            while (len-- != 0)
            {
                da = (byte)((crc >> 8) ^ buffer[bufindex++]);
                da ^= (byte)(da >> 4);
                crc = (ushort)((crc << 8) ^ (ushort)(da << 12) ^ (ushort)(da << 5) ^ da);
            }
            return crc;
        }

        /// <summary>
        /// The argument overwrites the property initializer, so new AslEncoder() writes and checks
        /// a CRC.
        /// </summary>
        public AslEncoder(Boolean useCrc = true)
        {
            this.UseCRC = useCrc;
        }

        public virtual IEnumerable<byte> Decode(IEnumerable<byte> input)
        {
            List<byte> decoded = new List<byte>();

            //check prefix equal
            if (!input.Take(Prefix.Length).SequenceEqual(Prefix))
                return new List<byte>();

            //check suffix equal
            if (!input.Reverse().Take(Suffix.Length + 2).Reverse().Take(2).SequenceEqual(Suffix))
                return new List<byte>();

            //remove prefix and suffix, then decode
            int prefixLength = Prefix.Length;
            int suffixLength = Suffix.Length;
            // Keeps only the escaped payload between the prefix and the suffix, dropping the two
            // trailing check bytes. For the payload [1, 144, 2] the frame is FF 90 82 01 90 90 02
            // 90 83 plus two CRC bytes, 11 bytes in all, so 11 - 3 - 2 - 2 = 4 bytes are
            // unescaped.
            var toDecode = input.Skip(prefixLength).Take(input.Count() - prefixLength - suffixLength - 2).ToList();

            for (var i = 0; i < toDecode.Count(); ++i)
            {
                if (toDecode[i] == DLE_BYTE)
                {
                    // A DLE at the last index has no partner, so it counts as a lone DLE.
                    if (i + 1 < toDecode.Count && toDecode[i + 1] == DLE_BYTE)
                    {
                        decoded.Add(toDecode[i]);
                        ++i;
                    }
                    else
                    {
                        return new List<byte>();
                    }
                }
                else
                {
                    decoded.Add(toDecode[i]);
                }
            }
            
            // The CRC covers the unescaped payload, which is the same data Encode ran its CRC
            // over.
            ushort crc = CalcCRC16CCITT(decoded);

            // BitConverter reads the last two frame bytes in the same byte order it used when
            // Encode wrote them.
            ushort frameCrc = BitConverter.ToUInt16(input.Reverse().Take(2).Reverse().ToArray(), 0);

            // The CRC is only checked when UseCRC is true; with it off the two trailing bytes
            // are ignored.
            if(UseCRC && crc != frameCrc)
            {
                decoded.Clear();
            }

            return decoded;
        }

        public virtual IEnumerable<byte> Encode(IEnumerable<byte> input)
        {
            List<byte> encoded = new List<byte>();
            encoded.AddRange(Prefix);
            //Sequential DLE_ are encoded as 2 DLE
            foreach (var i in input)
            {
                // Doubling every DLE means a lone DLE never appears inside an encoded payload,
                // which lets Decode reject one as corrupt.
                if (i == DLE_BYTE)
                    encoded.Add(i);
                encoded.Add(i);
            }

            encoded.AddRange(Suffix);

            if (UseCRC)
            {
                var inputCrc = BitConverter.GetBytes(CalcCRC16CCITT(input));

                encoded.AddRange(inputCrc);
            }
            else
            {
                // Two zero bytes keep the frame layout the same as with a CRC, so Decode can still
                // strip them.
                encoded.Add(0);
                encoded.Add(0);
            }

            

            return encoded.ToArray();
        }

    }
}
