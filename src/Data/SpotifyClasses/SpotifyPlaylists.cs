/*
 * Holds one page of playlists: next and previous point at neighbouring pages, offset and total may
 * be null, and items holds this page.
 */
namespace SpotyPortal.Data.SpotifyClasses
{
    public class SpotifyPlaylists
    {
        public string href { get; set; }
        public int limit { get; set; }
        public string next { get; set; }
        public int? offset { get; set; }
        public string previous { get; set; }
        public int? total { get; set; }
        public Playlist[] items { get; set; }
    }
}
