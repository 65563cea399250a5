/*
 * Wraps a native stream and builds its codec context wrapper once, in the constructor, from the
 * stream's codec pointer; Index reads the native index each time.
 */
using System;
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVStream
    {
        unsafe private AutoGen.AVStream* _stream;
        private AVCodecContext _codecContext;

        unsafe public AutoGen.AVStream* NativeObj { get { return _stream; } }

        public AVCodecContext CodecContext { get { return _codecContext; } }

        unsafe public int Index { get { return _stream->index; } }

        unsafe public AVStream(AutoGen.AVStream* stream)
        {
            this._stream = stream;
            _codecContext = new AVCodecContext(stream->codec);
        }
    }
}
