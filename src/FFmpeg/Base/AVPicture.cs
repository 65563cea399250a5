/*
 * Sizes and fills picture buffers. GetSize gives the bytes that a format and dimensions need, and
 * Fill points a frame's or picture's plane pointers and line sizes into that buffer.
 */
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVPicture
    {
        unsafe private AutoGen.AVPicture* _picture;

        unsafe public AutoGen.AVPicture* NativeObj { get { return _picture; } }

        unsafe public AVPicture(AutoGen.AVPicture* picture)
        {
            this._picture = picture;
        }

        public static int GetSize(AVPixelFormat format, int width, int height)
        {
            return FFmpegInvoke.avpicture_get_size(format, width, height);
        }

        unsafe public static bool Fill(AVFrame frame, SByteBuffer buffer, AVPixelFormat format, int width, int height)
        {
            // The frame pointer can be cast because a native frame begins with the same data and
            // linesize arrays as a picture.
            var result = FFmpegInvoke.avpicture_fill((AutoGen.AVPicture*)frame.NativeObj, buffer.NativeObj, format, width, height);
            // The native fill gives the picture's byte count on success, a negative code on failure.
            return result >= 0;
        }

        unsafe public static bool Fill(AVPicture picture, SByteBuffer buffer, AVPixelFormat format, int width, int height)
        {
            var result = FFmpegInvoke.avpicture_fill(picture.NativeObj, buffer.NativeObj, format, width, height);
            return result >= 0;
        }
    }
}
