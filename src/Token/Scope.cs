/*
 * Maps each ScopeType to its Spotify OAuth scope string.
 */
namespace SpotyPortal.Token
{
  internal class Scope
  {
    public enum ScopeType
    {
      UserReadEmail,
      UserReadPrivate,
      PlaylistReadPrivate,
      UserReadPlaybackState,
      UserModifyPlaybackState,
      UserReadCurrentlyPlaying
    }

    /// <summary>
    /// Ordered to match ScopeType: GetScope indexes this array by the enum's value, so both must
    /// change together.
    /// </summary>
    private static string[] Scopes = { "user-read-email", "user-read-private", "playlist-read-private", "user-read-playback-state", "user-modify-playback-state", "user-read-currently-playing" };

    public static string[] GetAllScopes()
    {
      return Scopes;
    }

    internal static string GetScope(ScopeType scopeType)
    {
      return Scopes[(int)scopeType];
    }
  }
}
