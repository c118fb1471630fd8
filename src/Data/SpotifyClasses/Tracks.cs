/*
 * Holds a tracks reference as a link plus an optional item count.
 */
namespace SpotyPortal.Data.SpotifyClasses
{
    public class Tracks
    {
        public string href { get; set; }
        public int? total { get; set; }
    }
}
