/*
 * Native layout of a bitstream filter context that ties together a filter, its private data and an
 * optional parser.
 */
using System.Diagnostics.CodeAnalysis;

namespace FFmpeg.AutoGen
{
    public unsafe struct AVBitStreamFilterContext
    {
        public void* priv_data;

        public AVBitStreamFilter* filter;

        public AVCodecParserContext* parser;

        public AVBitStreamFilterContext* next;
    }
}
