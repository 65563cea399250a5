/*
 * Pairs a raw address with the type T it is meant to point to, which PointerType reports.
 */
using System;

namespace FFmpeg.Base
{
    public class DefinedPointer<T>
    {
        public Type PointerType { get { return typeof(T); } }

        public IntPtr IntPtr { get; private set; }

        public DefinedPointer(IntPtr intPtr)
        {
            IntPtr = intPtr;
        }
    }
}
