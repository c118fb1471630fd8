// Part of the Spotify stand-in: points the Spotify addresses that the plug-in names at the stand-in
// given by the setting SPOTIFY_STUB (for example http://127.0.0.1:5180/); without it nothing is redirected.
using System;
using System.Net;

namespace SpotifyStub
{
  public class SpotifyRedirect : IWebRequestCreate
  {
    private readonly string stub;

    private SpotifyRedirect(string stub)
    {
      this.stub = stub.TrimEnd('/');
    }

    public static bool Register()
    {
      string stub = Environment.GetEnvironmentVariable("SPOTIFY_STUB");
      if (string.IsNullOrEmpty(stub))
        return false;
      WebRequest.RegisterPrefix("https://api.spotify.com/", new SpotifyRedirect(stub));
      WebRequest.RegisterPrefix("https://accounts.spotify.com/", new SpotifyRedirect(stub));
      return true;
    }

    public WebRequest Create(Uri uri)
    {
      return WebRequest.CreateHttp(stub + uri.PathAndQuery);
    }
  }
}
