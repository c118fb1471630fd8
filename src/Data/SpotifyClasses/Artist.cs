namespace SpotyPortal.Data.SpotifyClasses
{
    /// <summary>
    /// An artist of an album or a track; only the name is shown.
    /// </summary>
    public class Artist
    {
        public string name { get; set; }
    }

    /// <summary>
    /// An artist of a queued item.
    /// </summary>
    public class ItemArtist
    {
        public string name { get; set; }
    }
}
