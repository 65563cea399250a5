/*
 * Wraps the native decoder calls in the order a decode follows: find a decoder by id, allocate a
 * context, copy stream settings into it, open it, decode packets into frames, then close it. Each
 * helper turns a native status into a bool, or a native pointer into a wrapper or null, so callers
 * never see the exact error code.
 */
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVCodec
    {
        unsafe private AutoGen.AVCodec* _codec;

        unsafe public AutoGen.AVCodec* NativeObj { get { return _codec; } }

        unsafe public AVCodec(AutoGen.AVCodec* codec)
        {
            this._codec = codec;
        }

        unsafe public static AVCodec FindDecoder(AVCodecID id)
        {
            var codec = FFmpegInvoke.avcodec_find_decoder(id);
            if (codec != null) { return new AVCodec(codec); }
            return null;
        }

        unsafe public static AVCodecContext AllocContext3(AVCodec codec)
        {
            var codecContext = FFmpegInvoke.avcodec_alloc_context3(codec.NativeObj);
            if (codecContext != null) { return new AVCodecContext(codecContext); }
            return null;
        }

        unsafe public static bool CopyContext(AVCodecContext dest, AVCodecContext src)
        {
            var result = FFmpegInvoke.avcodec_copy_context(dest.NativeObj, src.NativeObj);
            return result == 0;
        }

        unsafe public static bool Open2(AVCodecContext context, AVCodec codec)
        {
            var result = FFmpegInvoke.avcodec_open2(context.NativeObj, codec.NativeObj, null);
            return result >= 0;
        }

        unsafe public static bool DecodeVideo2(AVCodecContext codecContext, AVFrame frame, out bool frameFinished, AVPacket packet)
        {
            int temp = 0;
            var result = FFmpegInvoke.avcodec_decode_video2(codecContext.NativeObj, frame.NativeObj, &temp, packet.NativeObj);
            // The native flag is nonzero once a whole picture is in frame; a true return with
            // frameFinished false means the packet was accepted but more input is needed before a
            // picture comes out.
            frameFinished = temp > 0;
            return result >= 0;
        }

        unsafe public static void Close(AVCodecContext codecContext)
        {
            FFmpegInvoke.avcodec_close(codecContext.NativeObj);
        }
    }
}
