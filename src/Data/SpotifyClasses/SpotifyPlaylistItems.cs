namespace SpotyPortal.Data.SpotifyClasses
{
    /// <summary>
    /// One page of a playlist's tracks; next is null on the last page.
    /// </summary>
    public class SpotifyPlaylistItems
    {
        public string next { get; set; }
        public PlaylistItem[] items { get; set; }
    }

    /// <summary>
    /// track is null for a removed track.
    /// </summary>
    public class PlaylistItem
    {
        public bool is_local { get; set; }
        public Track track { get; set; }
    }

    public class Track
    {
        public string id { get; set; }
        public string name { get; set; }
        public int duration_ms { get; set; }
        public bool is_playable { get; set; }
        public Album album { get; set; }
        public Artist[] artists { get; set; }
    }
}
