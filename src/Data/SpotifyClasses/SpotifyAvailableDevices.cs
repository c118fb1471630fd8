/*
 * Plain classes whose lower-case property names follow the Spotify Web API's JSON fields, so a
 * response deserializes straight into them. SpotifyFunctions reads the device list and an album's
 * name, release date and images from them, then maps these into the app's own types.
 */
namespace SpotyPortal.Data.SpotifyClasses
{
  public class SpotifyAvailableDevices
  {
    /// <summary>
    /// Each entry becomes one AvailableDevices in GetAvailableDevices; a null array there gives an
    /// empty list.
    /// </summary>
    public Device[] devices { get; set; }
  }
  public class Image
  {
    public string url { get; set; }
    /// <summary>
    /// Nullable because sizes can be absent; GetImage's width test is false for a null width, so
    /// such an image is chosen only as the first-image fallback.
    /// </summary>
    public int? height { get; set; }
    public int? width { get; set; }
  }
 
  public class External_Urls
  {
    public string spotify { get; set; }
  }
  public class Followers
  {
    public string href { get; set; }
    public int total { get; set; }
  }

  public class External_Ids
  {
    public string isrc { get; set; }
    public string ean { get; set; }
    public string upc { get; set; }
  }

  public class Device
  {
    public string id { get; set; }
    public bool is_active { get; set; }
    public bool is_private_session { get; set; }
    public bool is_restricted { get; set; }
    public string name { get; set; }
    public string type { get; set; }
    public int volume_percent { get; set; }
  }

  public class Album
  {
    public string album_type { get; set; }
    public int total_tracks { get; set; }
    public string[] available_markets { get; set; }
    public External_Urls external_urls { get; set; }
    public string href { get; set; }
    public string id { get; set; }
    public Image[] images { get; set; }
    public string name { get; set; }
    /// <summary>
    /// Kept as the raw string and copied unchanged into SongInfo.Year.
    /// </summary>
    public string release_date { get; set; }
    public string release_date_precision { get; set; }
    public Restrictions restrictions { get; set; }
    public string type { get; set; }
    public string uri { get; set; }
    public Copyright[] copyrights { get; set; }
    public External_Ids external_ids { get; set; }
    public string[] genres { get; set; }
    public string label { get; set; }
    public int popularity { get; set; }
    public string album_group { get; set; }
    public Artist[] artists { get; set; }
  }

  public class Restrictions
  {
    public string reason { get; set; }
  }
  public class Copyright
  {
    public string text { get; set; }
    public string type { get; set; }
  }
}
