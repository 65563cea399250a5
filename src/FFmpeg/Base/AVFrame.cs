/*
 * Wraps a native frame. Alloc returns null when the native allocation fails, and Data0 wraps the
 * first data plane pointer in a new buffer object on each read.
 */
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVFrame
    {
        unsafe private AutoGen.AVFrame* _frame;

        unsafe public AutoGen.AVFrame* NativeObj { get { return _frame; } }

        unsafe public SByteBuffer Data0 { get { return new SByteBuffer(_frame->data_0); } }

        unsafe public AVFrame(AutoGen.AVFrame* frame)
        {
            this._frame = frame;
        }

        unsafe public static AVFrame Alloc()
        {
            var frame = FFmpegInvoke.av_frame_alloc();
            if (frame != null) { return new AVFrame(frame); }
            return null;
        }
    }
}
