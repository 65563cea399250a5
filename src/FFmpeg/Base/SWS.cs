/*
 * Creates, runs and frees software scaling contexts that convert images between sizes and pixel
 * formats. GetContext returns null on failure and passes no filters or extra parameters. Scale
 * processes the source slice that starts at row srcSliceY and is srcSliceH rows high, writing the
 * matching rows of dest.
 */
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class SWS
    {
        unsafe public static SWSContext GetContext(int srcW, int srcH, AVPixelFormat srcFormat, int dstW, int dstH, AVPixelFormat dstFormat, int flags)
        {
            var context = FFmpegInvoke.sws_getContext(srcW, srcH, srcFormat, dstW, dstH, dstFormat, flags, null, null, null);
            if (context != null) { return new SWSContext(context); }
            return null;
        }

        unsafe public static void Scale(SWSContext context, SByteBuffer srcSlice, SIntBuffer srcStride, int srcSliceY, int srcSliceH, SByteBuffer dest, SIntBuffer dstStride)
        {
            // Fixing the address of each single pointer field gives native code a one-element
            // plane array, so only plane 0 is passed for both source and destination.
            fixed (byte** srcSliceBuffer = &srcSlice.NativeObj, destBuffer = &dest.NativeObj)
            {
                FFmpegInvoke.sws_scale(context.NativeObj, srcSliceBuffer, srcStride.NativeObj, srcSliceY, srcSliceH, destBuffer, dstStride.NativeObj);
            }
        }

        unsafe public static void Scale(SWSContext context, DByteBuffer srcSlice, SIntBuffer srcStride, int srcSliceY, int srcSliceH, DByteBuffer dest, SIntBuffer dstStride)
        {
            // Here the wrappers already hold plane pointer arrays, so they are passed as they are.
            FFmpegInvoke.sws_scale(context.NativeObj, srcSlice.NativeObj, srcStride.NativeObj, srcSliceY, srcSliceH, dest.NativeObj, dstStride.NativeObj);
        }

        unsafe public static void FreeContext(SWSContext context)
        {
            FFmpegInvoke.sws_freeContext(context.NativeObj);
        }
    }

    public class SWSContext
    {
        unsafe private SwsContext* _context;

        unsafe public SwsContext* NativeObj { get { return _context; } }

        unsafe public SWSContext(SwsContext* context)
        {
            this._context = context;
        }
    }
}
