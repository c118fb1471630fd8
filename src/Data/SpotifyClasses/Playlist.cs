namespace SpotyPortal.Data.SpotifyClasses
{
    /// <summary>
    /// One playlist of the user's playlists page.
    /// </summary>
    public class Playlist
    {
        public string id { get; set; }
        public string name { get; set; }
        public Image[] images { get; set; }
        public Owner owner { get; set; }
    }

    public class Owner
    {
        public string display_name { get; set; }
    }
}
