/*
 * Settings read by VideoFile.AddWatermark: a time window in seconds, a position and an optional
 * watermark height.
 */
namespace Ixnevia.Video
{
    public class WatermarkParams
    {
        public int startTime { get; set; }
        public int endTime { get; set; }
        public WatermarkLocation location { get; set; }
        public int scaleHeight { get; set; }
    }
}
