/*
 * Plain data holders: an array of segments, each with an integer start time and an integer end
 * time.
 */
namespace Ixnevia.Video
{
    public class VideoCompositionSegmentArray { public VideoCompositionSegment[] segments { get; set; } }
    public class VideoCompositionSegment
    {
        public int startTime { get; set; }
        public int endTime { get; set; }
    }
}
