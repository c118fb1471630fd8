using System;
using SpotyPortal.Data;
using System.Threading;
using SpotyPortal.WebServices;

namespace SpotyPortal.DomainServices
{
  public class ThreadService
  {
    private readonly TokenService tokenService;
    private readonly SpotifyFunctions spotifyFunctions;
    private readonly object playbackLock;

    internal event EventHandler<SongAndTimeUpdateEventArgs> SongAndTimeUpdate;

    internal ThreadService(TokenService tokenService, SpotifyFunctions spotifyFunctions, object playbackLock)
    {
      this.tokenService = tokenService;
      this.spotifyFunctions = spotifyFunctions;
      this.playbackLock = playbackLock;
    }

    /// <summary>
    /// Sleeps until the tokens are close to expiry, refreshes them, and repeats; a failed refresh is
    /// tried again after 2 seconds. Leaves the loop as soon as cancellation is signalled while
    /// waiting.
    /// </summary>
    public void CheckingToUpdateTokens(CancellationToken token)
    {
      while (!token.IsCancellationRequested)
      {
        var msLeft = tokenService.GetTimeLeftForSpotifyTokens();

        // Zero or negative time left means the tokens are already due, so they are refreshed at
        // once.
        if (msLeft > 0)
        {
          if (token.WaitHandle.WaitOne(msLeft))
            break;
        }
        try
        {
          tokenService.UpdateTokens();
        }
        catch (Exception e)
        {
          Console.WriteLine(e.Message);
          if (token.WaitHandle.WaitOne(2000))
            break;
        }
      }
    }

    /// <summary>
    /// Polls the playing track every 2 seconds and raises SongAndTimeUpdate only while something is
    /// playing.
    /// </summary>
    public void UpdatingSongAndTime(CancellationToken cancellation)
    {
      while (!cancellation.IsCancellationRequested)
      {
        // Holds the shared playback lock across the web call and the event, so handlers run under
        // it.
        lock (playbackLock)
        {
          UpdatedSongInfo updatedTrack = spotifyFunctions.GetCurrentPlayingTrack(tokenService.Tokens);

          if (updatedTrack != null && updatedTrack.IsPlaying)
          {
            SongAndTimeUpdate?.Invoke(this, new SongAndTimeUpdateEventArgs()
            {
              CurrentPlayingTrack = updatedTrack
            });
          }
        }

        Thread.Sleep(2000);
      }
    }
  }
}
