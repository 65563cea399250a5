/*
 * Wraps a native demuxer context and exposes its streams as managed wrappers.
 */
using System.Collections.Generic;
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVFormatContext
    {
        unsafe private AutoGen.AVFormatContext* _formatContext;

        unsafe public AutoGen.AVFormatContext* NativeObj { get { return _formatContext; } }

        unsafe public List<AVStream> Streams
        {
            get
            {
                // A new list and new wrappers are built on every read; for example, two native
                // streams give two fresh AVStream objects each time, so wrappers from separate
                // reads are distinct objects.
                List<AVStream> streams = new List<AVStream>();
                for (int i = 0; i < _formatContext->nb_streams; i++)
                {
                    streams.Add(new AVStream(_formatContext->streams[i]));
                }
                return streams;
            }
        }

        unsafe public AVFormatContext(AutoGen.AVFormatContext* formatContext)
        {
            this._formatContext = formatContext;
        }
    }
}
