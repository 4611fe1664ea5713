/*
 * Converts between structs and raw byte arrays using the interop marshaler's layout, so a struct
 * can be turned into bytes to send and a received buffer can be read back as a struct.
 */
using System.Runtime.InteropServices;

namespace AltaLor.Isl
{
    class StructMarshaler
    {
        public static T ByteArrayToStructure<T>(ref byte[] bytes)
        where T : struct
        {
            // The array is pinned so the garbage collector cannot move it while the marshaler
            // reads through its address, and the handle is freed even if the copy throws.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        public static byte[] StructureToByteArray<T>(ref T structure)
        {
            // The length is the struct's marshaled size, which can differ from its managed size.
            byte[] bytes = new byte[Marshal.SizeOf(structure)];

            GCHandle handle = new GCHandle();
            try
            {
                handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                // Passing false skips freeing an old structure, since the fresh array holds none.
                Marshal.StructureToPtr(structure, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                if (handle.IsAllocated)
                {
                    handle.Free();
                }
            }

            return bytes;
        }
    }
}
