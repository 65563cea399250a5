/*
 * Prepares the native libraries and frees wrapper objects. The constructor sets the DLL search
 * directory before any native call, so the first P/Invoke loads the libraries from dllPath. It
 * then registers formats, codecs, devices, filters and network support.
 */
using System;
using FFmpeg.AutoGen;
using System.Runtime.InteropServices;

namespace FFmpeg.Base
{
    public class FFmpegController
    {
        [DllImport("kernel32", SetLastError = true, EntryPoint = "SetDllDirectory")]
        private static extern bool SetDllDirectory(string lpPathName);

        public FFmpegController(string dllPath)
        {
            SetDllDirectory(dllPath);
            FFmpegInvoke.av_register_all();
            FFmpegInvoke.avcodec_register_all();
            FFmpegInvoke.avdevice_register_all();
            FFmpegInvoke.avfilter_register_all();
            FFmpegInvoke.avformat_network_init();
        }

        // This function frees an auto class object/s
        unsafe public static void FreeAuto(params object[] objs)
        {
            foreach (var obj in objs)
            {
                // Nulls are skipped, so unallocated or failed results can be passed in.
                if (obj == null) { continue; }

                if (obj is SByteBuffer)
                {
                    AV.FreeDirectly(((SByteBuffer)obj).NativeObj);
                } else if (obj is AVPacket) {
                    AV.FreePacket((AVPacket)obj);
                } else if (obj is AVFrame) {
                    AV.FreeDirectly(((AVFrame)obj).NativeObj);
                } else if (obj is SWSContext) {
                    SWS.FreeContext((SWSContext)obj);
                } else {
                    // Objects earlier in the list have already been freed by the time this throws.
                    throw new Exception("You can not use FreeAuto on " + obj.GetType());
                }
            }
        }
    }
}
