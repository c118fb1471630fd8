/*
 * Drives the plug-in's window with actions sent straight to OnAction. Tests check list control 50,
 * the GUI properties the window publishes and the player state held by the shared SpotifyServer.
 * Each test instance authorizes again and resets the player to paused, unshuffled and repeat-off,
 * so tests start alike despite sharing one server. Open swaps in a fresh, initialized and
 * activated window, and Dispose releases the last one. Player sends raw player commands with the
 * saved access token to set up or check state outside the window.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Threading;
using MediaPortal.GUI.Library;
using SpotifyStub;
using SpotyPortal.Data;
using SpotyPortal.DomainServices;
using Xunit;
using Action = MediaPortal.GUI.Library.Action;

namespace SpotyPortal.Tests
{
  /// <summary>
  /// The plug-in's window as the example and MediaPortal join it, against the stand-ins.
  /// </summary>
  [Collection("stand-ins")]
  public class WindowTests : IDisposable
  {
    private readonly StandIns standIns;
    /// <summary>
    /// Holds the window opened most recently; Open and Dispose dispose it, so one instance is alive
    /// at a time.
    /// </summary>
    private SpotyPortal window;

    public WindowTests(StandIns standIns)
    {
      this.standIns = standIns;
      // Authorize rewrites tokens.json, so a token file edited by an earlier test does not carry
      // over.
      standIns.Authorize();
      Player("PUT", "pause");
      Player("PUT", "shuffle?state=false");
      Player("PUT", "repeat?state=off");
    }

    public void Dispose()
    {
      window?.Dispose();
    }

    private SpotyPortal Open()
    {
      window?.Dispose();
      window = new SpotyPortal();
      // Init has to succeed before the window is added and activated.
      Assert.True(window.Init());
      GUIWindowManager.Add(window);
      GUIWindowManager.ActivateWindow(window.GetWindowId());
      return window;
    }

    /// <summary>
    /// Sends the action times times; for example, MOVE_DOWN with 2 moves the selection two rows.
    /// </summary>
    private void Send(Action.ActionType type, int times = 1)
    {
      for (int n = 0; n < times; n++)
        window.OnAction(new Action(type));
    }

    private void Click(int controlId)
    {
      // The select action applies to the focused control, so focusing first makes SELECT_ITEM act
      // as a click on controlId.
      window.GetControl(controlId).Focus = true;
      Send(Action.ActionType.ACTION_SELECT_ITEM);
    }

    private GUIListControl List => (GUIListControl) window.GetControl(50);

    private string[] Labels => List.ListItems.Select(i => i.Label).ToArray();

    private static string Property(string name) => GUIPropertyManager.GetProperty(name);

    /// <summary>
    /// Reads a private instance field. An unknown name makes GetField return null, and GetValue
    /// then throws.
    /// </summary>
    private static object Field(object owner, string name) =>
      owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

    private static int Player(string method, string command, string body = "")
    {
      var request = WebRequest.Create("https://api.spotify.com/v1/me/player/" + command);
      request.Method = method;
      request.Headers.Add("Authorization", "Bearer " + StandIns.ReadTokens().AccessToken);
      // The request stream is opened even for an empty body, so every command goes out with a
      // body.
      using (var stream = request.GetRequestStream())
        stream.Write(System.Text.Encoding.UTF8.GetBytes(body), 0, body.Length);
      try
      {
        using (var response = (HttpWebResponse) request.GetResponse())
          return (int) response.StatusCode;
      }
      catch (WebException e)
      {
        // Returning the error status instead of throwing lets callers set up state without caring
        // about the response.
        return (int) ((HttpWebResponse) e.Response).StatusCode;
      }
    }

    /// <summary>
    /// Opens Evening Jazz, whose first three tracks (a local file, an unplayable and a removed
    /// track) the list skips, and selects its song at the given list index.
    /// </summary>
    private void OpenJazzAt(int song)
    {
      // From the first playlist, one MOVE_DOWN reaches Evening Jazz and SELECT opens it. Then song
      // more moves pick the row, so song 1 selects the second listed track.
      Open();
      Send(Action.ActionType.ACTION_MOVE_DOWN);
      Send(Action.ActionType.ACTION_SELECT_ITEM);
      Send(Action.ActionType.ACTION_MOVE_DOWN, song);
    }

    [Fact]
    public void OpeningListsThePlaylistsByNameWithCachedCoversAndTakesThePlayerState()
    {
      // Playback context, shuffle and repeat are set before Open, so the window has to read them
      // from the player.
      Player("PUT", "play?device_id=device1", "{\"context_uri\":\"spotify:user:lena.berg:playlist:acoustic\"}");
      Player("PUT", "shuffle?state=true");
      Player("PUT", "repeat?state=context");
      Open();

      Assert.Equal(new[] { "Acoustic Mornings", "Evening Jazz", "Road Trip", "Voice Memos" }, Labels);
      Assert.Equal("4", Property("#SpotyPortal.MediasCount"));
      // Control 2 reflects shuffle and control 30 reflects repeat, matching what Click(2) and
      // Click(30) change in ControlsChangeThePlayer.
      Assert.True(((GUICheckButton) window.GetControl(2)).Selected);
      Assert.True(((GUICheckButton) window.GetControl(30)).Selected);
      Assert.True(window.GetControl(53010).IsVisible);
      string cover = List.ListItems[0].ThumbnailImage;
      Assert.Equal(Path.Combine(StandIns.Thumbs, "cover-acoustic.jpg"), cover);
      DateTime written = File.GetLastWriteTimeUtc(cover);

      // The pause lets a rewritten cover get a later timestamp. An unchanged time after reopening
      // shows the cached file was reused.
      Thread.Sleep(20);
      Open();
      Assert.Equal(written, File.GetLastWriteTimeUtc(List.ListItems[0].ThumbnailImage));
    }

    [Fact]
    public void BrowsingShowsPlaylistAndSongDetailsAndBackReselectsThePlaylist()
    {
      Open();
      Send(Action.ActionType.ACTION_MOVE_DOWN);
      Assert.Equal("Evening Jazz", Property("#SpotyPortal.PlaylistNameOrSongTitle"));
      Assert.Equal("Jazz Radio", Property("#SpotyPortal.Owner"));
      Assert.Equal(Path.Combine(StandIns.Thumbs, "cover-jazz.jpg"), Property("#SpotyPortal.CoverImage"));

      Send(Action.ActionType.ACTION_SELECT_ITEM);
      Assert.Equal(new[] { "Blue Lanterns", "Slow Rain", "Live at the Hall (full concert)" }, Labels);
      // Under an hour the format is mm:ss, and from an hour up it is hh:mm:ss; 3725 s shows as
      // 01:02:05.
      Assert.Equal(new[] { "05:12", "04:44", "01:02:05" }, List.ListItems.Select(i => i.Label2));
      Assert.Equal("3", Property("#SpotyPortal.MediasCount"));
      Assert.Equal("Evening Jazz", Property("#SpotyPortal.PlayListNameLabel"));
      Assert.True(window.GetControl(70).IsVisible);
      Assert.Equal("Blue Lanterns", Property("#SpotyPortal.PlaylistNameOrSongTitle"));
      Assert.Equal("Ada Moss, Ben Cole & Cy Dorsey", Property("#SpotyPortal.Artist"));
      Assert.Equal("After Hours", Property("#SpotyPortal.Album"));
      Assert.Equal("1959-03-02", Property("#SpotyPortal.Year"));
      Assert.Equal("05:12", Property("#SpotyPortal.Length"));

      Send(Action.ActionType.ACTION_PREVIOUS_MENU);
      Assert.Equal("Evening Jazz", List.SelectedListItem.Label);
      // The playlist total is the sum of the three listed tracks: 312 + 284 + 3725 = 4321 s, which
      // is 01:12:01.
      Assert.Equal("01:12:01", List.SelectedListItem.Label2);
      Assert.Same(window, GUIWindowManager.ActiveWindow);

      Send(Action.ActionType.ACTION_SELECT_ITEM);
      // After going home and coming back, the song list is still open.
      Send(Action.ActionType.ACTION_SWITCH_HOME);
      GUIWindowManager.ActivateWindow(window.GetWindowId());
      Assert.Equal("Blue Lanterns", Labels[0]);
    }

    [Fact]
    public void ASongListWithoutPlayableSongsShowsItsOwnCountAndNameAndNoSongOfAnotherList()
    {
      Open();
      Send(Action.ActionType.ACTION_MOVE_DOWN);
      Send(Action.ActionType.ACTION_SELECT_ITEM);
      Send(Action.ActionType.ACTION_PREVIOUS_MENU);
      // Back leaves Evening Jazz (row 1) selected, so two moves down reach Voice Memos (row 3).
      Send(Action.ActionType.ACTION_MOVE_DOWN, 2);
      Send(Action.ActionType.ACTION_SELECT_ITEM);

      Assert.Empty(Labels);
      Assert.Equal("0", Property("#SpotyPortal.MediasCount"));
      Assert.Equal("Voice Memos", Property("#SpotyPortal.PlayListNameLabel"));
      // Neither select nor play in the empty list may start anything or fall back to the songs of
      // the list shown before.
      Send(Action.ActionType.ACTION_SELECT_ITEM);
      Assert.False(standIns.Server.IsPlaying);
      Send(Action.ActionType.ACTION_MUSIC_PLAY);
      Assert.NotEqual("Blue Lanterns", Property("#SpotyPortal.Current.Title"));
    }

    [Fact]
    public void ASongWhoseAlbumHasNoImagesIsListedWithoutOne()
    {
      Open();
      Send(Action.ActionType.ACTION_SELECT_ITEM);

      Assert.Equal(new[] { "First Light", "Kettle On", "Window Seat" }, Labels);
      // A missing album image gives an empty string, not null.
      Assert.Equal(string.Empty, List.ListItems[2].ThumbnailImage);
    }

    [Fact]
    public void RefusedRequestsLeaveTheListsEmptyAndNothingPlaying()
    {
      Open();
      Send(Action.ActionType.ACTION_MOVE_DOWN);
      // As after the stand-in's restart: it knows no access token any more.
      ((System.Collections.IDictionary) Field(standIns.Server, "accessTokens")).Clear();

      // Every later request is refused. The list stays empty and play does nothing, and reopening
      // the window changes neither.
      Send(Action.ActionType.ACTION_SELECT_ITEM);
      Assert.Empty(Labels);
      Send(Action.ActionType.ACTION_MUSIC_PLAY);
      Assert.False(standIns.Server.IsPlaying);
      Open();
      Assert.Empty(Labels);
      Send(Action.ActionType.ACTION_SELECT_ITEM);
      Assert.Empty(Labels);
    }

    [Fact]
    public void ClickingASongPlaysThatSongOfThePlaylistOnThisMachine()
    {
      OpenJazzAt(1);
      Send(Action.ActionType.ACTION_SELECT_ITEM);

      // ej05 is the second listed track, and playback is moved to the device named after this
      // machine.
      Assert.Equal("ej05", (string) standIns.Server.CurrentTrack["id"]);
      Assert.Equal(Environment.MachineName, standIns.Server.ActiveDevice);
      Assert.True(standIns.Server.IsPlaying);
      Assert.True(window.GetControl(53010).IsVisible);
      Assert.Equal("Slow Rain", Property("#SpotyPortal.Current.Title"));
    }

    [Fact]
    public void PlayAtThePlaylistLevelStartsItsFirstTrack()
    {
      Open();
      // Two moves reach Road Trip, and play at the playlist level starts its first track, rt01.
      Send(Action.ActionType.ACTION_MOVE_DOWN, 2);
      Send(Action.ActionType.ACTION_MUSIC_PLAY);

      Assert.Equal("rt01", (string) standIns.Server.CurrentTrack["id"]);
      Assert.True(window.GetControl(53010).IsVisible);
    }

    [Fact]
    public void TheOverlayFollowsThePlayer()
    {
      OpenJazzAt(1);
      Send(Action.ActionType.ACTION_SELECT_ITEM);
      // After 4.5 s the overlay should have updated. The pattern allows 3 to 6 s of play time for
      // timing jitter.
      Thread.Sleep(4500);

      Assert.Matches("^00:0[3-6]/04:44$", Property("#SpotyPortal.Current.PlayTime"));
      Assert.Equal("Ada Moss", Property("#SpotyPortal.Current.Artist"));
      Assert.Equal("After Hours", Property("#SpotyPortal.Current.Album"));
      Assert.Equal(Path.Combine(StandIns.Thumbs, "album-after-hours-300.jpg"), Property("#SpotyPortal.CurrentCoverImage"));
      // The next-track properties use the #Spotify prefix, not #SpotyPortal.
      Assert.Equal("Ben Cole Quartet", Property("#Spotify.Next.Artist"));
      Assert.Equal("Live at the Hall (full concert)", Property("#Spotify.Next.Title"));
    }

    [Fact]
    public void ControlsChangeThePlayer()
    {
      var player = standIns.Server;
      OpenJazzAt(1);
      Send(Action.ActionType.ACTION_STOP);
      Send(Action.ActionType.ACTION_SELECT_ITEM);

      // PAUSE toggles: the first press pauses and the second resumes.
      Send(Action.ActionType.ACTION_PAUSE);
      Assert.False(player.IsPlaying);
      Send(Action.ActionType.ACTION_PAUSE);
      Assert.True(player.IsPlaying);
      Send(Action.ActionType.ACTION_NEXT_ITEM);
      Assert.Equal("ej06", (string) player.CurrentTrack["id"]);
      Send(Action.ActionType.ACTION_PREV_ITEM);
      Assert.Equal("ej05", (string) player.CurrentTrack["id"]);
      Click(2);
      Assert.True(player.Shuffle);
      Click(30);
      Assert.Equal("context", player.Repeat);
      // From context, the next click on control 30 goes back to off.
      Click(30);
      Assert.Equal("off", player.Repeat);

      // The wait lets the overlay fill before STOP, so the check below shows STOP clearing it.
      Thread.Sleep(2500);
      Send(Action.ActionType.ACTION_STOP);
      Assert.False(player.IsPlaying);
      Assert.False(window.GetControl(53010).IsVisible);
      foreach (var overlay in new[] { "CurrentCoverImage", "Current.Artist", "Current.Title", "Current.Album", "Current.PlayTime" })
        Assert.Equal(string.Empty, Property("#SpotyPortal." + overlay));
      Assert.Equal(string.Empty, Property("#Spotify.Next.Artist"));
      Assert.Equal(string.Empty, Property("#Spotify.Next.Title"));
    }

    [Theory]
    [InlineData(Action.ActionType.ACTION_PREVIOUS_MENU)]
    [InlineData(Action.ActionType.ACTION_EXIT)]
    public void LeavingStopsPlaybackAndTheTokenWatcher(Action.ActionType leave)
    {
      Open();
      Send(Action.ActionType.ACTION_MUSIC_PLAY);
      Send(leave);

      Assert.False(standIns.Server.IsPlaying);
      Assert.Null(GUIWindowManager.ActiveWindow);
      Assert.Equal(string.Empty, Property("#SpotyPortal.Current.Title"));
      // The private refresh thread inside the service must have ended once the window is left.
      Assert.False(((Thread) Field(Field(window, "spotyPortalService"), "updateTokenThread")).IsAlive);
    }

    [Fact]
    public void TheWatcherRefreshesTheTokenBeforeItExpiresAndKeepsTheRefreshToken()
    {
      // The short 203 s lifetime applies only to this authorization. Resetting it to 3600 makes
      // the refresh return a normal lifetime, which is checked below.
      standIns.Server.ExpiresIn = 203;
      standIns.Authorize();
      standIns.Server.ExpiresIn = 3600;
      var before = StandIns.ReadTokens();
      Open();
      // Open does not refresh at once. The refresh is expected within 4.5 s, so 203 s left already
      // counts as close to expiry.
      Assert.Equal(before.AccessToken, StandIns.ReadTokens().AccessToken);

      Thread.Sleep(4500);
      var after = StandIns.ReadTokens();
      Assert.NotEqual(before.AccessToken, after.AccessToken);
      Assert.Equal(before.RefreshToken, after.RefreshToken);
      Assert.Equal(3600, after.ExpiresIn);
    }

    [Fact]
    public void AFailedRefreshIsTriedAgain()
    {
      standIns.Server.ExpiresIn = 203;
      standIns.Authorize();
      standIns.Server.ExpiresIn = 3600;
      string accessToken = StandIns.ReadTokens().AccessToken;
      Open();
      var tokens = ((TokenService) Field(Field(window, "spotyPortalService"), "tokenService")).Tokens;
      string refreshToken = tokens.RefreshToken;
      // Changing the in-memory refresh token makes refreshes fail. After 4 s the file is
      // unchanged, and restoring the token lets a retry succeed within 2.5 s.
      tokens.RefreshToken = "unknown-to-the-stand-in";

      Thread.Sleep(4000);
      Assert.Equal(accessToken, StandIns.ReadTokens().AccessToken);
      tokens.RefreshToken = refreshToken;
      Thread.Sleep(2500);
      Assert.NotEqual(accessToken, StandIns.ReadTokens().AccessToken);
    }

    [Fact]
    public void ExpiredTokensAreRefreshedBeforeTheFirstRequest()
    {
      // Last refreshed a month ago: the time left no longer fits an int.
      var stale = StandIns.ReadTokens();
      // Thirty days is 2,592,000,000 ms, which exceeds int.MaxValue (2,147,483,647).
      stale.CreationTime = DateTime.Now.AddDays(-30);
      stale.AccessToken = "expired-a-month-ago";
      using (var file = File.Create(StandIns.TokensFile))
        new DataContractJsonSerializer(typeof(TokenEntities)).WriteObject(file, stale);
      Open();

      // All four playlists are listed, so the first requests already used a refreshed token.
      Assert.Equal(4, Labels.Length);
      Assert.NotEqual(stale.AccessToken, StandIns.ReadTokens().AccessToken);
    }
  }
}
