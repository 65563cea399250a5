/*
 * Wrappers around raw native pointers: single and double byte pointers for image data and plane
 * arrays, and int pointers for strides.
 */
using System;

namespace FFmpeg.Base
{
    public class SByteBuffer
    {
        /// <summary>
        /// This is a public field rather than a property so that SWS.Scale can take its address
        /// inside a fixed statement.
        /// </summary>
        unsafe public Byte* NativeObj;

        unsafe public SByteBuffer(Byte* buffer)
        {
            NativeObj = buffer;
        }

        unsafe public IntPtr ToIntPtr()
        {
            return new IntPtr(NativeObj);
        }
    }

    public class DByteBuffer
    {
        unsafe public Byte** NativeObj;

        unsafe public DByteBuffer(Byte** buffer)
        {
            NativeObj = buffer;
        }
    }

    public class SIntBuffer
    {
        unsafe public int* NativeObj;

        unsafe public SIntBuffer(int* buffer)
        {
            NativeObj = buffer;
        }

        unsafe public int GetArrayComponent(int index)
        {
            // There is no bounds check, so index must lie inside the native array.
            return NativeObj[index];
        }
    }

    public class DIntBuffer
    {
        unsafe public int** NativeObj;

        unsafe public DIntBuffer(int** buffer)
        {
            NativeObj = buffer;
        }
    }
}
