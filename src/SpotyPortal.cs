/*
 * A MediaPortal window that browses playlists and their songs and controls playback through one
 * SpotyPortalService instance. List clicks, checkbox toggles and remote actions go to the service.
 * The service answers with either a new MusicInfoList to show or the track that started playing.
 * UpdateListControl rebuilds the list from that result and attaches selection handlers that fit
 * the list level. Skin text travels through GUIPropertyManager properties: the selection handlers
 * describe the highlighted item, while the service's SongAndTimeUpdate event and the play actions
 * fill the now-playing overlay. Remembered indexes and the playlist name survive list rebuilds, so
 * going back to the playlists level restores the highlighted playlist.
 */
using MediaPortal.GUI.Library;
using Action = MediaPortal.GUI.Library.Action;
using SpotyPortal.ApplicationServices;
using SpotyPortal.Configuration;
using SpotyPortal.Data;
using System;

namespace SpotyPortal
{
  /// <summary>
  /// Plugin window that lists playlists and songs and controls playback.
  /// ISetupForm tells MediaPortal that this window has a setup dialog and provides its description.
  /// </summary>
  public class SpotyPortal : GUIWindow, ISetupForm
  {
    #region Skin Variables

    /// <summary>
    /// MediaPortal binds each attributed field to the control with that id in the loaded skin XML,
    /// so the ids must match SpotyPortal.xml.
    /// </summary>
    [SkinControlAttribute(70)]
    protected GUIFadeLabel playListNameLabel;
    [SkinControlAttribute(50)]
    protected GUIListControl playList;

    //Overlay related
    [SkinControlAttribute(53010)]
    protected GUIImage nowPlayingBackground;

    /// <summary>
    /// Both checkboxes are set from the service's playback state on page load and report their
    /// state back to the service when clicked.
    /// </summary>
    [SkinControlAttribute(2)]
    protected GUICheckButton shuffleCheckBox;

    [SkinControlAttribute(30)]
    protected GUICheckButton repeatCheckBox;
    #endregion

    /// <summary>
    /// Set when a playlist is highlighted and published as #SpotyPortal.PlayListNameLabel on the
    /// next list rebuild, so the songs view shows the playlist that was opened.
    /// </summary>
    private string currentPlaylistName = string.Empty;

    /// <summary>
    /// Separate cursor memories for the two list levels; UpdateListControl applies the one that
    /// matches the list it builds.
    /// </summary>
    private int lastSelectedPlaylistIndex = 0;
    /// <summary>
    /// Reset to 0 on ACTION_PREVIOUS_MENU, so the next playlist opened starts with its first song
    /// selected.
    /// </summary>
    private int lastSelectedSongIndex = 0;


    /// <summary>
    /// The window owns the service for its whole lifetime; Dispose calls Exit on it.
    /// </summary>
    private readonly SpotyPortalService spotyPortalService = new SpotyPortalService();

    public SpotyPortal()
    {
      // Subscribed once for the window's lifetime, so the overlay keeps updating between user
      // actions.
      spotyPortalService.SongAndTimeUpdate += SongAndTimeIsUpdated;
      // Gives the skin a background before the first page load.
      GUIPropertyManager.SetProperty("#SpotyPortal.Background", @"SMPBackgrounds\music\default.jpg");
    }

    #region Song and Overlay Functions

    /// <summary>
    /// Call back when an other song is played, or the playtime has been updated.
    /// Updates the property stringvariables.
    /// </summary>
    private void SongAndTimeIsUpdated(object sender, SongInfoEventArgs e)
    {
      // Only the current-track part of the event data is used.
      UpdateNowPlayingOverlay(e.CurrentPlayingTrack);
    }

    /// <summary>
    /// Updates the skin with the song, artist, album, progression and the next song.
    /// </summary>
    private void UpdateNowPlayingOverlay(UpdatedSongInfo currentSongInfo)
    {
      // Example: a Duration of 215000 ms gives "03:35", and progress of 61000 ms gives "01:01", so
      // PlayTime becomes "01:01/03:35".
      string trackLengthStr = MillisecondsToShortString(currentSongInfo.Duration);
      // Cast to ulong because the formatting helper only takes ulong.
      string playTimeStr = MillisecondsToShortString((ulong) currentSongInfo.ProgressMilliseconds);

      GUIPropertyManager.SetProperty("#SpotyPortal.CurrentCoverImage", currentSongInfo.ImagePath);
      GUIPropertyManager.SetProperty("#SpotyPortal.Current.Artist", currentSongInfo.Artist);
      GUIPropertyManager.SetProperty("#SpotyPortal.Current.Title", currentSongInfo.Name);
      GUIPropertyManager.SetProperty("#SpotyPortal.Current.Album", currentSongInfo.AlbumTitle);
      GUIPropertyManager.SetProperty("#SpotyPortal.Current.PlayTime", playTimeStr + "/" + trackLengthStr);
      // These keys use the "#Spotify." prefix, not "#SpotyPortal.", so the skin must reference
      // them under that name.
      GUIPropertyManager.SetProperty("#Spotify.Next.Artist", currentSongInfo.NextArtist);
      GUIPropertyManager.SetProperty("#Spotify.Next.Title", currentSongInfo.NextSong);
    }

    /// <summary>
    /// Clear the overlay with cover image, artist, song and progression.
    /// </summary>
    private void ClearNowPlayingOverlay()
    {
      // Empties the same seven keys UpdateNowPlayingOverlay sets. It runs on stop, when leaving
      // the plugin, and when backing out of the top list level.
      GUIPropertyManager.SetProperty("#SpotyPortal.CurrentCoverImage", string.Empty);
      GUIPropertyManager.SetProperty("#SpotyPortal.Current.Artist", string.Empty);
      GUIPropertyManager.SetProperty("#SpotyPortal.Current.Title", string.Empty);
      GUIPropertyManager.SetProperty("#SpotyPortal.Current.Album", string.Empty);
      GUIPropertyManager.SetProperty("#SpotyPortal.Current.PlayTime", string.Empty);
      GUIPropertyManager.SetProperty("#Spotify.Next.Artist", string.Empty);
      GUIPropertyManager.SetProperty("#Spotify.Next.Title", string.Empty);
    }
    #endregion

    #region ISetupForm Members

    public string Author()
    {
      return "Tellalor";
    }

    public bool CanEnable()
    {
      return true;
    }

    public bool DefaultEnabled()
    {
      return true;
    }

    public string Description()
    {
      return "Spotify plugin for Media Portal";
    }

    /// <summary>
    /// Returning true puts the plugin on the home screen with PluginName as the button text and
    /// empty image names.
    /// </summary>
    public bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus,
                        out string strPictureImage)
    {
      strButtonText = PluginName();
      strButtonImage = string.Empty;
      strButtonImageFocus = string.Empty;
      strPictureImage = string.Empty;
      return true;
    }

    public int GetWindowId()
    {
      // Reuses the window id so the setup form and the window report the same id.
      return GetID;
    }

    public bool HasSetup()
    {
      return true;
    }
    public string PluginName()
    {
      return "Spoty Portal";
    }

    public void ShowPlugin()
    {
      // Show does not block, so the configuration window stays open alongside MediaPortal's
      // configuration.
      ConfigurationWindow configForm = new ConfigurationWindow();
      configForm.Show();
    }

    #endregion

    #region Base Overrides
    public override int GetID
    {
      // MediaPortal uses this id to route navigation to this window.
      get { return 51778; }
    }

    public override bool Init()
    {
      // Loads the skin file from the active skin folder and returns whatever Load returns.
      return Load(GUIGraphicsContext.Skin + @"\SpotyPortal.xml");
    }

    protected override void OnPageLoad()
    {
      // The base call comes first so the skin controls are bound before they are used below.
      base.OnPageLoad();

      spotyPortalService.StartTokensSurveillanceThread();

      var playbackState = spotyPortalService.GetPlaybackState();
      // With no playback state the checkboxes and overlay visibility keep their skin defaults.
      if (playbackState != null)
      {
        shuffleCheckBox.Selected = playbackState.Shuffle;
        repeatCheckBox.Selected = playbackState.Repeat;

        nowPlayingBackground.IsVisible = playbackState.Playing;
      }

      // The service supplies the first list to show, and UpdateListControl picks the handlers for
      // its level.
      var playlist = spotyPortalService.OnPageLoad();
      UpdateListControl(playlist);
    }

    protected override void OnClicked(int controlId, GUIControl control, Action.ActionType actionType)
    {
      #region Windows Buttons
      if (controlId == playList.GetID)
      {
        // An empty list has nothing to open or play.
        if (actionType == Action.ActionType.ACTION_SELECT_ITEM && playList.SelectedListItem != null)
        {
          MusicInfoList playlist = spotyPortalService.OnClickedInList();
          if (playlist != null)
            UpdateListControl(playlist);
          else
          {
            var currentTrack = spotyPortalService.StartPlayingSong();
            // Start the overlay background, if it isnt already started
            if (!nowPlayingBackground.IsVisible)
            {
              nowPlayingBackground.IsVisible = true;
              UpdateNowPlayingOverlay(new UpdatedSongInfo(currentTrack));
            }
          }
        }
      }
      #endregion

      #region Window Checkboxes

      else if (controlId == shuffleCheckBox.GetID)
      {
        // Passes the checkbox's current Selected state to the service.
        spotyPortalService.OnShuffleChanged(shuffleCheckBox.Selected);
      }
      else if (controlId == repeatCheckBox.GetID)
      {
        spotyPortalService.OnRepeatChanged(repeatCheckBox.Selected);
      }
      #endregion
      // Every click, handled or not, also reaches the base window.
      base.OnClicked(controlId, control, actionType);
    }

    /// <summary>
    /// Handles button and remote events
    /// </summary>
    /// <param name="action"></param>
    public override void OnAction(Action action)
    {
      switch (action.wID)
      {
          #region Navigate in the list
        // The service returns the parent level's list. At the top level it returns null, and then
        // the overlay is cleared and the base handles leaving the window. The early return keeps
        // the base from running twice.
        case Action.ActionType.ACTION_PREVIOUS_MENU:
          lastSelectedSongIndex = 0;
          MusicInfoList playlist = spotyPortalService.OnActionPreviousMenu();
          if (playlist == null)
          {
            ClearNowPlayingOverlay();
            base.OnAction(action);
            return;
          }
          UpdateListControl(playlist);
          return;
          #endregion

          #region Play The playing song
        // Works like selecting a song: the overlay is filled directly only when it was hidden.
        case Action.ActionType.ACTION_MUSIC_PLAY:
          var currentTrack = spotyPortalService.StartPlayingSong();
          if (!nowPlayingBackground.IsVisible)
          {
            nowPlayingBackground.IsVisible = true;
            // Null from the playlist level, where the first track is not known; the progress
            // thread fills the overlay then.
            if (currentTrack != null)
              UpdateNowPlayingOverlay(new UpdatedSongInfo(currentTrack));
          }
          break;
        // Hides the overlay background as well as clearing its text, so the next play shows it
        // again.
        case Action.ActionType.ACTION_STOP:
          spotyPortalService.StopPlayingSong();
          ClearNowPlayingOverlay();
          nowPlayingBackground.IsVisible = false;
          break;
        case Action.ActionType.ACTION_PAUSE:
          spotyPortalService.PlayPausePlayingSong();
          break;
        case Action.ActionType.ACTION_PREV_ITEM:
          spotyPortalService.SkipToPreviousSong();
          break;
        case Action.ActionType.ACTION_NEXT_ITEM:
          spotyPortalService.SkipToNextSong();
          break;
          #endregion

          #region Leave the plugin
        // These actions shut the service down and clear the overlay, then fall through to
        // base.OnAction below, which performs the navigation.
        case Action.ActionType.ACTION_POWER_OFF:
        case Action.ActionType.ACTION_EXIT:
        case Action.ActionType.ACTION_SWITCH_HOME:
          spotyPortalService.Exit();
          ClearNowPlayingOverlay();
          break;
          #endregion
      }

      base.OnAction(action);
    }

    public override void Dispose()
    {
      // Exit is called here as well as on the leaving actions.
      spotyPortalService.Exit();
      base.Dispose();
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Shows hours only when hours or days are nonzero, and days only when days are nonzero, each
    /// as two digits. Examples: 59000 ms gives "00:59", 3725000 ms gives "01:02:05", and 90000000
    /// ms (25 h) gives "01:01:00:00".
    /// </summary>
    private string MillisecondsToShortString(ulong length)
    {
      TimeSpan tsLen = TimeSpan.FromMilliseconds(length);

      int days = tsLen.Days;
      int hours = tsLen.Hours;
      int minutes = tsLen.Minutes;
      int seconds = tsLen.Seconds;

      return (days > 0 ? string.Format("{0:D2}:", days) : string.Empty) +
             ((days > 0) || (hours > 0) ? string.Format("{0:D2}:", hours) : string.Empty) +
             string.Format("{0:D2}:", minutes) + string.Format("{0:D2}", seconds);
    }

    /// <summary>
    /// Updates the list from a MusicInfoList, Playlists or Songs
    /// </summary>
    /// <param name="musicInfoList"></param>
    private void UpdateListControl(MusicInfoList musicInfoList)
    {
      // The playlist name label only makes sense while a playlist's songs are shown.
      playListNameLabel.IsVisible = (musicInfoList.State == ListState.Songs);

      // Rebuilds the list from scratch. MusicTag keeps the source object so the selection handlers
      // can cast it back.
      playList.Clear();
      foreach (IMusicInfo listItem in musicInfoList.MusicInfo)
      {
        GUIListItem musicInfo = new GUIListItem(listItem.Name);
        musicInfo.Label2 = MillisecondsToShortString(listItem.Duration);
        musicInfo.ThumbnailImage = listItem.ImagePath;
        musicInfo.IconImage = listItem.ImagePath;
        musicInfo.IconImageBig = listItem.ImagePath;
        musicInfo.MusicTag = listItem;
        // The handler depends on the list level. Items from any other state get no selection
        // handler.
        if (musicInfoList.State == ListState.Playlists)
          musicInfo.OnItemSelected += OnSelectionChangedPlayList;
        else if (musicInfoList.State == ListState.Songs)
          musicInfo.OnItemSelected += OnSelectionChangedSongList;
        playList.Add(musicInfo);
        // Restores the remembered cursor for this level; playlists and songs keep separate
        // indexes.
        playList.SelectedListItemIndex = (musicInfoList.State == ListState.Playlists)
          ? lastSelectedPlaylistIndex
          : lastSelectedSongIndex;
      }
      // Item count of the list just built; the label is the playlist last highlighted at the
      // playlists level.
      GUIPropertyManager.SetProperty("#SpotyPortal.MediasCount", musicInfoList.MusicInfo.Count.ToString());
      GUIPropertyManager.SetProperty("#SpotyPortal.PlayListNameLabel", currentPlaylistName);
      playList.Focus = true;
    }

    /// <summary>
    /// Called when an item in the Playlist list has been selected
    /// </summary>
    /// <param name="item"></param>
    /// <param name="parent"></param>
    private void OnSelectionChangedPlayList(GUIListItem item, GUIControl parent)
    {
      // The as-cast gives null when the tag is not a PlaylistInfo, and then nothing is updated.
      var playlistInfo = item.MusicTag as PlaylistInfo;
      if (playlistInfo != null)
      {
        GUIPropertyManager.SetProperty("#SpotyPortal.CoverImage", playlistInfo.ImagePath);
        GUIPropertyManager.SetProperty("#SpotyPortal.PlaylistNameOrSongTitle", playlistInfo.Name);
        GUIPropertyManager.SetProperty("#SpotyPortal.Owner", playlistInfo.Owner);
        GUIPropertyManager.SetProperty("#SpotyPortal.Length", MillisecondsToShortString(playlistInfo.Duration));

        // Records the cursor and name for later rebuilds and tells the service which playlist is
        // highlighted, so a later select opens that playlist.
        lastSelectedPlaylistIndex = playList.SelectedListItemIndex;
        currentPlaylistName = playlistInfo.Name;
        spotyPortalService.UpdateCurrentPlaylist(playlistInfo.Id, playList.SelectedListItemIndex);
      }
    }

    /// <summary>
    /// Called when an item in the song list has been selected
    /// </summary>
    /// <param name="item"></param>
    /// <param name="parent"></param>
    private void OnSelectionChangedSongList(GUIListItem item, GUIControl parent)
    {
      // Like the playlist handler, this ignores items whose tag is not a SongInfo.
      var songInfo = item.MusicTag as SongInfo;
      if (songInfo != null)
      {
        GUIPropertyManager.SetProperty("#SpotyPortal.CoverImage", songInfo.ImagePath);
        GUIPropertyManager.SetProperty("#SpotyPortal.PlaylistNameOrSongTitle", songInfo.Name);
        GUIPropertyManager.SetProperty("#SpotyPortal.Length", MillisecondsToShortString(songInfo.Duration));
        GUIPropertyManager.SetProperty("#SpotyPortal.Artist", songInfo.Artist);
        GUIPropertyManager.SetProperty("#SpotyPortal.Album", songInfo.AlbumTitle);
        GUIPropertyManager.SetProperty("#SpotyPortal.Year", songInfo.Year);

        // Keeps the service's current song and its list position in step with the cursor.
        lastSelectedSongIndex = playList.SelectedListItemIndex;
        spotyPortalService.UpdateCurrentSong(songInfo, playList.SelectedListItemIndex);
      }
    }

    #endregion
  }
}
