/*
 * Thin wrapper over a native codec context. Its properties read the native struct on every access,
 * so they reflect changes made by native calls such as opening the codec. CodecType goes through
 * AVMediaTypeAdapter and throws on any value the adapter does not list.
 */
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVCodecContext
    {
        unsafe private AutoGen.AVCodecContext* _codecContext;

        unsafe public AutoGen.AVCodecContext* NativeObj { get { return _codecContext; } }

        unsafe public AVMediaType CodecType { get { return AVMediaTypeAdapter.ToWrapped(_codecContext->codec_type); } }

        unsafe public AVCodecID CodecId { get { return _codecContext->codec_id; } }

        unsafe public int Width { get { return _codecContext->width; } }

        unsafe public int Height { get { return _codecContext->height; } }

        unsafe public AVPixelFormat PixelFormat { get { return _codecContext->pix_fmt; } }

        unsafe public AVCodecContext(AutoGen.AVCodecContext* codecContext)
        {
            this._codecContext = codecContext;
        }
    }
}
