namespace SpotyPortal.Data.SpotifyClasses
{
    public class SpotifyStartPlaybackBody
    {
        public string context_uri { get; set; } // Album, artist or playlist uri to play
        public Offset offset { get; set; } // Indicates from where in the context playback should start
        public int position_ms { get; set; } // Indicates from what position to start playback, (must be a positive number). A value of 0 will play from the start of the track
    }

    /// <summary>
    /// Zero-based position of the first track to play inside context_uri.
    /// </summary>
    public class Offset
    {
        public int position { get; set; }
    }
}
