/*
 * Opens a media input and probes its streams. OpenInput returns null on any nonzero native status,
 * and FindStreamInfo should run on the context it returns before stream codec settings are used.
 */
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVFormat
    {
        unsafe public static AVFormatContext OpenInput(string filename)
        {
            AutoGen.AVFormatContext* context = null;
            var result = FFmpegInvoke.avformat_open_input(&context, filename, null, null);
            if (result == 0) { return new AVFormatContext(context); }
            return null;
        }

        unsafe public static bool FindStreamInfo(AVFormatContext context)
        {
            var result = FFmpegInvoke.avformat_find_stream_info(context.NativeObj, null);
            return result >= 0;
        }
    }
}
