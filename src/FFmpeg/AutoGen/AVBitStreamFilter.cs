/*
 * Mirrors the native FFmpeg bitstream filter description, holding callbacks as opaque addresses
 * and a next link.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace FFmpeg.AutoGen
{
    public unsafe struct AVBitStreamFilter
    {
        public sbyte* name;

        public int priv_data_size;

        public IntPtr filter;

        public IntPtr close;

        public AVBitStreamFilter* next;
    }
}
