/*
 * Holds the two explicit-content filter flags, named after snake_case JSON keys.
 */
namespace SpotyPortal.Data.SpotifyClasses
{
    public class Explicit_Content
    {
        public bool filter_enabled { get; set; }
        public bool filter_locked { get; set; }
    }
}
