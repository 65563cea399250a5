/*
 * Plain data classes that Newtonsoft.Json fills from ffprobe's JSON report on a media file. The
 * root holds a list of per-stream records and one container-level format record, and each stream
 * carries a disposition flag set and a small tag set. No member has logic, so values are exactly
 * what the report holds. JSON keys with no matching property are skipped. Properties with no
 * matching key keep their defaults (0 or null), so a stream that lacks a width or a tag leaves it
 * zero or null rather than failing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixnevia.Video.FFProbe
{
    /// <summary>
    /// Disposition flags of one stream; ffprobe writes each as 0 or 1, so they are kept as int
    /// rather than bool.
    /// </summary>
    public class Disposition
    {
        [JsonProperty("default")]
        public int Default { get; set; }

        [JsonProperty("dub")]
        public int Dub { get; set; }

        [JsonProperty("original")]
        public int Original { get; set; }

        [JsonProperty("comment")]
        public int Comment { get; set; }

        [JsonProperty("lyrics")]
        public int Lyrics { get; set; }

        [JsonProperty("karaoke")]
        public int Karaoke { get; set; }

        [JsonProperty("forced")]
        public int Forced { get; set; }

        [JsonProperty("hearing_impaired")]
        public int HearingImpaired { get; set; }

        [JsonProperty("visual_impaired")]
        public int VisualImpaired { get; set; }

        [JsonProperty("clean_effects")]
        public int CleanEffects { get; set; }

        [JsonProperty("attached_pic")]
        public int AttachedPic { get; set; }

        [JsonProperty("timed_thumbnails")]
        public int TimedThumbnails { get; set; }

        /// <summary>
        /// Captions, Descriptions, Metadata and Dependent have no attribute; Newtonsoft matches
        /// JSON names to property names regardless of case, so the lowercase keys still bind here.
        /// </summary>
        public int Captions { get; set; }

        public int Descriptions { get; set; }

        public int Metadata { get; set; }

        public int Dependent { get; set; }

        [JsonProperty("still_image")]
        public int StillImage { get; set; }
    }

    /// <summary>
    /// Root of the deserialized report; Streams keeps the order of the JSON array.
    /// </summary>
    public class FFProbeFileInfoResult
    {
        [JsonProperty("streams")]
        public List<Stream> Streams { get; set; }

        [JsonProperty("format")]
        public Format Format { get; set; }
    }

    public class Format
    {
        [JsonProperty("filename")]
        public string Filename { get; set; }

        [JsonProperty("nb_streams")]
        public int NbStreams { get; set; }

        [JsonProperty("nb_programs")]
        public int NbPrograms { get; set; }

        [JsonProperty("format_name")]
        public string FormatName { get; set; }

        [JsonProperty("format_long_name")]
        public string FormatLongName { get; set; }

        /// <summary>
        /// Times, sizes and bit rates arrive from ffprobe as JSON strings and are kept as strings,
        /// so callers parse them when they need numbers.
        /// </summary>
        [JsonProperty("start_time")]
        public string StartTime { get; set; }

        /// <summary>
        /// Duration and Size have no attribute and bind to their lowercase keys through
        /// case-insensitive name matching.
        /// </summary>
        public string Duration { get; set; }

        public string Size { get; set; }

        [JsonProperty("bit_rate")]
        public string BitRate { get; set; }

        [JsonProperty("probe_score")]
        public int ProbeScore { get; set; }
    }

    /// <summary>
    /// One entry per stream; video-only fields such as Width stay 0 on audio streams because those
    /// keys are absent. The class name matches System.IO.Stream, so code that imports both
    /// namespaces must qualify it.
    /// </summary>
    public class Stream
    {
        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("codec_name")]
        public string CodecName { get; set; }

        [JsonProperty("codec_long_name")]
        public string CodecLongName { get; set; }

        [JsonProperty("profile")]
        public string Profile { get; set; }

        [JsonProperty("codec_type")]
        public string CodecType { get; set; }

        [JsonProperty("codec_tag_string")]
        public string CodecTagString { get; set; }

        [JsonProperty("codec_tag")]
        public string CodecTag { get; set; }

        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("height")]
        public int Height { get; set; }

        [JsonProperty("coded_width")]
        public int CodedWidth { get; set; }

        [JsonProperty("coded_height")]
        public int CodedHeight { get; set; }

        [JsonProperty("closed_captions")]
        public int ClosedCaptions { get; set; }

        [JsonProperty("film_grain")]
        public int FilmGrain { get; set; }

        [JsonProperty("has_b_frames")]
        public int HasBFrames { get; set; }

        [JsonProperty("sample_aspect_ratio")]
        public string SampleAspectRatio { get; set; }

        [JsonProperty("display_aspect_ratio")]
        public string DisplayAspectRatio { get; set; }

        [JsonProperty("pix_fmt")]
        public string PixFmt { get; set; }

        [JsonProperty("level")]
        public int Level { get; set; }

        [JsonProperty("color_range")]
        public string ColorRange { get; set; }

        [JsonProperty("color_space")]
        public string ColorSpace { get; set; }

        [JsonProperty("color_transfer")]
        public string ColorTransfer { get; set; }

        [JsonProperty("color_primaries")]
        public string ColorPrimaries { get; set; }

        [JsonProperty("chroma_location")]
        public string ChromaLocation { get; set; }

        [JsonProperty("refs")]
        public int Refs { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Frame rates and the time base are rational strings such as "30000/1001" or "1/90000"; a
        /// tick count times the time base gives seconds, e.g. 900000 ticks at 1/90000 is 10 s.
        /// </summary>
        [JsonProperty("r_frame_rate")]
        public string RFrameRate { get; set; }

        [JsonProperty("avg_frame_rate")]
        public string AvgFrameRate { get; set; }

        [JsonProperty("time_base")]
        public string TimeBase { get; set; }

        /// <summary>
        /// Tick counts in the stream's time base; long, as hours of a fine time base pass Int32.
        /// </summary>
        [JsonProperty("start_pts")]
        public long StartPts { get; set; }

        [JsonProperty("start_time")]
        public string StartTime { get; set; }

        [JsonProperty("duration_ts")]
        public long DurationTs { get; set; }

        [JsonProperty("duration")]
        public string Duration { get; set; }

        [JsonProperty("bit_rate")]
        public string BitRate { get; set; }

        /// <summary>
        /// The frame count stays a string as ffprobe writes it, and a missing key leaves it null.
        /// </summary>
        [JsonProperty("nb_frames")]
        public string NbFrames { get; set; }

        [JsonProperty("extradata_size")]
        public int ExtradataSize { get; set; }

        [JsonProperty("disposition")]
        public Disposition Disposition { get; set; }

        [JsonProperty("tags")]
        public Tags Tags { get; set; }
    }

    /// <summary>
    /// Only these three stream tags are read; any other tags in the report are dropped during
    /// deserialization.
    /// </summary>
    public class Tags
    {
        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("handler_name")]
        public string HandlerName { get; set; }

        [JsonProperty("vendor_id")]
        public string VendorId { get; set; }
    }
}
