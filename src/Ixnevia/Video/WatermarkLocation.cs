/*
 * Watermark positions, each tagged in its Description with an ffmpeg overlay expression, where W
 * and H are the video's size, w and h are the watermark's size, and 5 is a pixel margin.
 */
namespace Ixnevia.Video
{
    using System.ComponentModel;
    using Newtonsoft.Json;

    public enum WatermarkLocation
    {
        [JsonProperty("topLeft")]
        [Description("overlay=5:5")]
        TopLeft,

        [JsonProperty("topCenter")]
        [Description("overlay=(W-w)/2:5")]
        TopCenter,

        [JsonProperty("topRight")]
        [Description("overlay=W-w-5:5")]
        TopRight,

        [JsonProperty("midLeft")]
        [Description("overlay=5:y=(H-h)/2")]
        MidLeft,

        [JsonProperty("center")]
        [Description("overlay=x=(W-w)/2:y=(H-h)/2")]
        Center,

        [JsonProperty("midRight")]
        [Description("overlay=W-w-5:y=(H-h)/2")]
        MidRight,

        [JsonProperty("bottomLeft")]
        [Description("overlay=5:H-h-5")]
        BottomLeft,

        [JsonProperty("bottomCenter")]
        [Description("overlay=(W-w)/2:H-h-5")]
        BottomCenter,

        /// <summary>
        /// For a 1920x1080 video with a 200x100 watermark this gives x = 1920-200-5 = 1715 and y =
        /// 1080-100-5 = 975.
        /// </summary>
        [JsonProperty("bottomRight")]
        [Description("overlay=W-w-5:H-h-5")]
        BottomRight
    }
}
