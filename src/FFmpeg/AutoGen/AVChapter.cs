/*
 * Native chapter record whose start and end are counted in units of its time_base.
 */
using System.Diagnostics.CodeAnalysis;

namespace FFmpeg.AutoGen
{
    public unsafe struct AVChapter
    {
        public int id;

        public AVRational time_base;

        public long start;

        public long end;

        public AVDictionary* metadata;
    }
}
