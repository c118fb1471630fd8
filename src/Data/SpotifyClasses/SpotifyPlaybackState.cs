namespace SpotyPortal.Data.SpotifyClasses
{
    /// <summary>
    /// repeat_state is "off", "track" or "context".
    /// </summary>
    public class SpotifyPlaybackState
    {
        public bool is_playing { get; set; }
        public string repeat_state { get; set; }
        public bool shuffle_state { get; set; }
    }

    public class SpotifyCurrentlyPlayingTrack
    {
        public Track item { get; set; }
        public int progress_ms { get; set; }
        public bool is_playing { get; set; }
    }

    /// <summary>
    /// The item of a queue answer; none of its fields is read.
    /// </summary>
    public class Currently_Playing
    {
    }

    /// <summary>
    /// A queued item.
    /// </summary>
    public class Queue
    {
        public string name { get; set; }
        public ItemArtist[] artists { get; set; }
    }
}
