/*
 * Wraps a native packet, either from an existing pointer or as a new zeroed struct pinned on the
 * managed heap.
 */
using System.Runtime.InteropServices;
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class AVPacket
    {
        unsafe private AutoGen.AVPacket* _packet;
        private GCHandle _handle;

        unsafe public AutoGen.AVPacket* NativeObj { get { return _packet; } }

        public GCHandle Handle { get { return _handle; } }

        unsafe public int StreamIndex { get { return _packet->stream_index; } }

        unsafe public AVPacket(AutoGen.AVPacket* packet)
        {
            this._packet = packet;
        }

        unsafe public AVPacket()
        {
            // Alloc boxes the struct and pins the box so its address stays fixed while native code
            // writes to it; the pin lasts until the handle is freed.
            _handle = GCHandle.Alloc(new AutoGen.AVPacket(), GCHandleType.Pinned);
            _packet = (AutoGen.AVPacket*)_handle.AddrOfPinnedObject().ToPointer();
        }
    }
}
