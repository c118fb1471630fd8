/*
 * Holds a Spotify user's id, display name and country.
 */
namespace SpotyPortal.Data.SpotifyClasses
{
    public class SpotifyUserProfile
    {
        public string id { get; set; }
        public string display_name { get; set; }
        public string country { get; set; }
    }
}
