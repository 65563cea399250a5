using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
}
