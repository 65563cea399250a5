/*
 * Native view of a reference-counted buffer: owner, data pointer and byte size.
 */
using System.Diagnostics.CodeAnalysis;

namespace FFmpeg.AutoGen
{
    public unsafe struct AVBufferRef
    {
        public AVBuffer* buffer;

        public byte* data;

        public int size;
    }
}
