/*
 * Holds the followers link and count; total is nullable, so a missing count stays null.
 */
namespace SpotyPortal.Data.SpotifyClasses
{
    public class PlaylistsFollowers
    {
        public string href { get; set; }
        public int? total { get; set; }
    }
}
