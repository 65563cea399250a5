/*
 * Maps the native media type enum one-to-one onto the wrapper's own enum, as used by
 * AVCodecContext.CodecType.
 */
using System;

namespace FFmpeg.Base
{
    public static class AVMediaTypeAdapter
    {
        public static AVMediaType ToWrapped(AutoGen.AVMediaType type)
        {
            // For example, AVMEDIA_TYPE_AUDIO becomes Audio; the NB count member is mapped as
            // well.
            switch(type)
            {
                case AutoGen.AVMediaType.AVMEDIA_TYPE_UNKNOWN:
                    return AVMediaType.Unknown;
                case AutoGen.AVMediaType.AVMEDIA_TYPE_VIDEO:
                    return AVMediaType.Video;
                case AutoGen.AVMediaType.AVMEDIA_TYPE_AUDIO:
                    return AVMediaType.Audio;
                case AutoGen.AVMediaType.AVMEDIA_TYPE_DATA:
                    return AVMediaType.Data;
                case AutoGen.AVMediaType.AVMEDIA_TYPE_SUBTITLE:
                    return AVMediaType.Subtitle;
                case AutoGen.AVMediaType.AVMEDIA_TYPE_ATTACHMENT:
                    return AVMediaType.Attachment;
                case AutoGen.AVMediaType.AVMEDIA_TYPE_NB:
                    return AVMediaType.NB;
            }
            // Reached only by values outside the listed members, such as an integer cast to the
            // enum, so callers get an exception rather than a default.
            throw new Exception("Unsupported AVMediaType " + type);
        }
    }
}
