/*
 * Wraps the raw container calls of NIFParseWrap in typed getters and setters, each returning the
 * native error code unchanged. Fixed-size values pass straight through. Byte arrays and strings
 * are read in two steps: first the stored size is queried, then the data is read into a buffer of
 * that size. On writes they are copied into unmanaged memory, which is freed before the method
 * returns. Nothing is cached between calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DotnetEdsNIFParse
{
    /// <summary>
    /// Typed Get/Set helpers over NIFParseWrap for the values a container holds.
    /// Strings are stored as UTF-8 with a terminating NUL; a bool is stored as a UInt32 of 1 or 0.
    /// </summary>
    public static class NIFParseUtil
    {
        /// <summary>
        /// Gives the enum name followed by the value as eight upper-case hex digits, so a code
        /// whose value is 34 ends in "(0x00000022)". A value with no enum name shows its decimal
        /// number in place of the name.
        /// </summary>
        public static string ErrorDetailToString(NIFParseWrap.ErrorCode inError)
        {
            return inError.ToString() + " (0x" + ((int)inError).ToString("X8") + ")";
        }

        public static NIFParseWrap.ErrorCode GetBoolData(IntPtr inRef, NIFParseWrap.ContainerID inId, out bool outData)
        {
            // outData is derived from value whatever err says, so check the returned code before
            // using it. Any non-zero word reads as true, not only 1.
            NIFParseWrap.ErrorCode err = NIFParseWrap.EdsCfpGetContainerData(inRef, inId, out UInt32 value);
            outData = value != 0;
            return err;
        }

        public static NIFParseWrap.ErrorCode GetUInt32Data(IntPtr inRef, NIFParseWrap.ContainerID inId, out uint outData)
        {
            return NIFParseWrap.EdsCfpGetContainerData(inRef, inId, out outData);
        }

        public static NIFParseWrap.ErrorCode GetUInt64Data(IntPtr inRef, NIFParseWrap.ContainerID inId, out ulong outData)
        {
            return NIFParseWrap.EdsCfpGetContainerData(inRef, inId, out outData);
        }

        public static NIFParseWrap.ErrorCode GetByteData(IntPtr inRef, NIFParseWrap.ContainerID inId, out byte[] outData)
        {
            outData = null;
            // Two native calls: the size query, then a fill of an array of exactly that size.
            // outData stays null unless both succeed, and a stored size of 0 gives an empty array
            // when the read succeeds.
            NIFParseWrap.ErrorCode err = NIFParseWrap.EdsCfpGetContainerDataSize(inRef, inId, out UInt32 size);
            if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
            {
                byte[] bytes = new byte[size];
                err = NIFParseWrap.EdsCfpGetContainerData(inRef, inId, ref bytes);
                if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
                {
                    outData = bytes;
                }
            }
            return err;
        }

        public static NIFParseWrap.ErrorCode GetStringData(IntPtr inRef, NIFParseWrap.ContainerID inId, out string outData)
        {
            outData = null;
            NIFParseWrap.ErrorCode err = NIFParseWrap.EdsCfpGetContainerDataSize(inRef, inId, out UInt32 size);
            if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
            {
                // Asks for at least one byte so that a stored size of 0 still has a buffer to
                // pass, while the native call is told the real size.
                IntPtr buf = Marshal.AllocHGlobal((int)Math.Max(size, 1));
                err = NIFParseWrap.EdsCfpGetContainerData(inRef, inId, NIFParseWrap.EdsDataType.StringContainer, size, buf);
                if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
                {
                    byte[] bytes = new byte[size];
                    Marshal.Copy(buf, bytes, 0, (int)size);
                    // The text ends at the first NUL, and without one the whole buffer is decoded.
                    // A size of 6 holding "abc" and three zero bytes gives "abc".
                    int length = Array.IndexOf(bytes, (byte)0);
                    outData = Encoding.UTF8.GetString(bytes, 0, length < 0 ? bytes.Length : length);
                }
                // Reached whether or not the read succeeded, so the buffer is released on both
                // paths.
                Marshal.FreeHGlobal(buf);
            }
            return err;
        }

        public static NIFParseWrap.ErrorCode SetBoolData(IntPtr inRef, NIFParseWrap.ContainerID inId, bool inData)
        {
            return NIFParseWrap.EdsCfpSetContainerData(inRef, inId, inData);
        }

        public static NIFParseWrap.ErrorCode SetUInt32Data(IntPtr inRef, NIFParseWrap.ContainerID inId, uint inData)
        {
            return NIFParseWrap.EdsCfpSetContainerData(inRef, inId, inData);
        }

        public static NIFParseWrap.ErrorCode SetUInt64Data(IntPtr inRef, NIFParseWrap.ContainerID inId, ulong inData)
        {
            return NIFParseWrap.EdsCfpSetContainerData(inRef, inId, inData);
        }

        public static NIFParseWrap.ErrorCode SetByteData(IntPtr inRef, NIFParseWrap.ContainerID inId, byte[] inData)
        {
            // A null array is written as an empty payload of length 0.
            return SetBuffer(inRef, inId, NIFParseWrap.EdsDataType.BytesContainer, inData ?? Array.Empty<byte>());
        }

        public static NIFParseWrap.ErrorCode SetStringData(IntPtr inRef, NIFParseWrap.ContainerID inId, string inData)
        {
            byte[] text = Encoding.UTF8.GetBytes(inData ?? "");
            // The new array starts zero-filled, so its extra last byte is the terminating NUL.
            // "ab" becomes 3 bytes, and null or "" becomes the single byte 0.
            byte[] bytes = new byte[text.Length + 1];
            Array.Copy(text, bytes, text.Length);
            return SetBuffer(inRef, inId, NIFParseWrap.EdsDataType.StringContainer, bytes);
        }

        private static NIFParseWrap.ErrorCode SetBuffer(IntPtr inRef, NIFParseWrap.ContainerID inId, NIFParseWrap.EdsDataType inType, byte[] inBytes)
        {
            // Uses the same one-byte floor as the string read, but the length sent is
            // inBytes.Length, so an empty array goes out with length 0. The unmanaged copy is
            // freed after the native call returns, whatever it reported.
            IntPtr buf = Marshal.AllocHGlobal(Math.Max(inBytes.Length, 1));
            Marshal.Copy(inBytes, 0, buf, inBytes.Length);
            NIFParseWrap.ErrorCode err = NIFParseWrap.EdsCfpSetContainerData(inRef, inId, inType, (UInt32)inBytes.Length, buf);
            Marshal.FreeHGlobal(buf);
            return err;
        }
    }
}
