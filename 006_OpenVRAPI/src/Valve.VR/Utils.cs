/*
 * Copies a string into unmanaged memory as NUL-terminated UTF-8, staging the bytes in a per-thread
 * buffer; the pointer must be freed with Marshal.FreeHGlobal.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Valve.VR
{
    public class Utils
    {
        /// <summary>
        /// The initializer runs only on the first thread, so other threads see null until the check
        /// below allocates.
        /// </summary>
        [ThreadStatic]
        static byte[] buffer = new byte[1024];

        public static nint ToUtf8(string managedString)
        {
            if (managedString == null)
                return IntPtr.Zero;

            var length = Encoding.UTF8.GetByteCount(managedString) + 1;

            if (buffer == null || buffer.Length < length)
                buffer = new byte[length];

            var written = Encoding.UTF8.GetBytes(managedString, 0, managedString.Length, buffer, 0);
            buffer[written] = 0;

            var ptr = Marshal.AllocHGlobal(written + 1);
            Marshal.Copy(buffer, 0, ptr, written + 1);

            return ptr;
        }
    }
}
