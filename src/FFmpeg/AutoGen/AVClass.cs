/*
 * Native layout of FFmpeg's class descriptor, giving a name, an option table, a version and
 * logging offsets; the IntPtr fields are native callbacks kept as raw addresses.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace FFmpeg.AutoGen
{
    public unsafe struct AVClass
    {
        public sbyte* class_name;

        public IntPtr item_name;

        public AVOption* option;

        public int version;

        public int log_level_offset_offset;

        public int parent_log_context_offset;

        public IntPtr child_next;

        public IntPtr child_class_next;

        public anon_5 category;

        public IntPtr get_category;

        public IntPtr query_ranges;
    }
}
