/*
 * Turns Spotify Web API calls into the app's own types. Each method names the scopes it needs,
 * builds the endpoint URL and hands it with the tokens to the base class's GetData, PutData or
 * PostData, then maps the response fields into SongInfo, PlaylistInfo, UpdatedSongInfo,
 * AvailableDevices, PlaybackState or UserProfile. Most reads turn a null response into an empty or
 * null result rather than an exception, while GetUserProfile throws. The private helpers join
 * artist names and pick one cover size.
 */
using System;
using System.Collections.Generic;
using System.Net;
using SpotyPortal.Data;
using SpotyPortal.Data.SpotifyClasses;
using SpotyPortal.Token;

namespace SpotyPortal.WebServices
{
  internal class SpotifyFunctions: SpotifyAPI
  {
    internal Dictionary<string, IMusicInfo> GetCurrentUsersPlaylists(TokenEntities tokens)
    {
      List<string> scopes = new List<string> { Scope.GetScope(Scope.ScopeType.PlaylistReadPrivate)};

      // One request only, so at most 45 playlists are listed; no next page is followed.
      string request = "https://api.spotify.com/v1/me/playlists?limit=45";
      SpotifyPlaylists playlists = GetData<SpotifyPlaylists>(request, scopes, tokens);

      Dictionary<string, IMusicInfo> items = new Dictionary<string, IMusicInfo>();

      // A failed request gives null, which lists no playlists.
      foreach(Playlist p in playlists?.items ?? new Playlist[0])
      {
          PlaylistInfo info = new PlaylistInfo
          {
            Name = p.name,
            Id = p.id,
            ImagePath = GetImage(p.images),
            Duration = 0
          };
          info.Owner = p.owner.display_name;

          // Dictionary.Add throws if the response lists the same id twice.
          items.Add(p.id, info);
      }

      return items;
    }

    internal Dictionary<string, List<IMusicInfo>> GetPlaylistItems(TokenEntities tokens, string playlistId)
    {
      List<string> scopes = new List<string> { Scope.GetScope(Scope.ScopeType.PlaylistReadPrivate) };

      // No limit is given here, so each page has the service's default size and the loop below
      // fetches the rest.
      string request = $"https://api.spotify.com/v1/playlists/{playlistId}/tracks";

      Dictionary<string, List<IMusicInfo>> songInfo = new Dictionary<string, List<IMusicInfo>>();
      List<IMusicInfo> songInfos = new List<IMusicInfo>();
      // Counts every item on all pages, the skipped ones too, so it stays the playlist's own index
      // for StartPlayback's offset. Example: local, playable, null track, playable gives positions
      // 1 and 3.
      int position = 0;

      do
      { 
        SpotifyPlaylistItems playlistItems = GetData<SpotifyPlaylistItems>(request, scopes, tokens);

        // A failed request gives null, which ends the list there.
        foreach (PlaylistItem item in playlistItems?.items ?? new PlaylistItem[0])
        {
          // Local files, entries with no track and tracks not playable here are left out.
          if (!item.is_local && item.track != null&& item.track.is_playable)
          {
            SongInfo info = new SongInfo
            {
              Id = item.track.id,
              Name = item.track.name,
              Duration = (ulong)item.track.duration_ms,
              AlbumTitle = item.track.album.name,
              Year = item.track.album.release_date,
              Position = position
            };

            info.Artist = GetArtists(item.track.artists);
            info.ImagePath = GetImage(item.track.album.images);

            songInfos.Add(info);
          }
          position++;
        }

        // Follows the next page URL; null or empty ends the loop.
        request = playlistItems?.next;

      } while (!string.IsNullOrEmpty(request));

      // The result always has exactly one key, the playlist id.
      songInfo.Add(playlistId, songInfos);

      return songInfo;
    }
    internal PlaybackState GetPlaybackState(TokenEntities tokens)
    {
      List<string> scopes = new List<string> { Scope.GetScope(Scope.ScopeType.UserReadCurrentlyPlaying) };

      // https://api.spotify.com/v1/me/player
      string request = "https://api.spotify.com/v1/me/player";
      SpotifyPlaybackState playbackState = GetData<SpotifyPlaybackState>(request, scopes, tokens);

      if (playbackState != null)
      {
        // Any repeat_state other than "off", such as "track" or "context", counts as repeat on.
        return new PlaybackState
        {
          Playing = playbackState.is_playing,
          Repeat = playbackState.repeat_state == "off" ? false : true,
          Shuffle = playbackState.shuffle_state
        };
      }

      return null;
    }
    internal UpdatedSongInfo GetCurrentPlayingTrack(TokenEntities tokens)
    {
      List<string> scopes = new List<string> { Scope.GetScope(Scope.ScopeType.UserReadCurrentlyPlaying)};
      string request = "https://api.spotify.com/v1/me/player/currently-playing";

      // The queue request needs the playback-state scope, unlike the track request.
      List<string> scopesQueue = new List<string> { Scope.GetScope(Scope.ScopeType.UserReadPlaybackState) };
      string requestQueue = "https://api.spotify.com/v1/me/player/queue";

      try
      {
        SpotifyCurrentlyPlayingTrack track = GetData<SpotifyCurrentlyPlayingTrack>(request, scopes, tokens);
        // Both requests run before the track is checked, so an idle player still costs two calls.
        SpotifyQueue queue = GetData<SpotifyQueue>(requestQueue, scopesQueue, tokens);

        // No response, no item or an empty id returns null below.
        if (track != null && track.item != null && !string.IsNullOrEmpty(track.item.id))
        {
          UpdatedSongInfo song = new UpdatedSongInfo
          {
            Id = track.item.id,
            Name = track.item.name,
            Duration = (ulong)track.item.duration_ms,
            AlbumTitle = track.item.album.name,
            Year = track.item.album.release_date,
            ProgressMilliseconds = track.progress_ms,
            IsPlaying = track.is_playing
          };

          song.Artist = GetArtists(track.item.artists);
          song.ImagePath = GetImage(track.item.album.images);

          // The first queued entry is the next song; an empty queue leaves NextArtist and NextSong
          // null.
          if (queue != null && queue.queue.Length > 0)
          {
            song.NextArtist = GetArtists(queue.queue[0].artists);
            song.NextSong = queue.queue[0].name;
          }

          return song;
        }

      }
      catch (NullReferenceException)
      {
        //ignore
      }
      // A cover that can't be downloaded skips this update, so the progress thread goes on.
      catch (WebException e)
      {
        Console.WriteLine(e.Message);
      }

      // Reached when nothing usable plays or an error was caught; ThreadService then raises no
      // event.
      return null;
    }

    /// <summary>
    /// A failed request gives no devices.
    /// </summary>
    internal List<AvailableDevices> GetAvailableDevices(TokenEntities tokens)
    {
      List<string> scopes = new List<string> { Scope.GetScope(Scope.ScopeType.UserReadPlaybackState) };
      string request = "https://api.spotify.com/v1/me/player/devices";
      SpotifyAvailableDevices availableDevices = GetData<SpotifyAvailableDevices>(request, scopes, tokens);

      List<AvailableDevices> devices = new List<AvailableDevices>();

      // Copies only id, name, active flag and volume; privacy, restriction and type are dropped.
      foreach(Device d in  availableDevices?.devices ?? new Device[0])
      {
        AvailableDevices device = new AvailableDevices
        {
          Id = d.id,
          Name = d.name,
          IsActive = d.is_active,
          VolumePercent = d.volume_percent
        };

        devices.Add(device);
      }

      return devices;
    }

    /// <summary>
    /// False when the request failed.
    /// </summary>
    internal bool TransferPlayback(string deviceId, TokenEntities tokens)
    {
      List<string> scopes = new List<string> { Scope.GetScope(Scope.ScopeType.UserModifyPlaybackState) };

      string request = "https://api.spotify.com/v1/me/player";

      SpotifyTransferBody body = new SpotifyTransferBody
      {
        device_ids = new string[] {deviceId}
      };

      // Only device_ids is sent, with no play flag.
      return PutData<SpotifyTransferBody>(request, scopes, body, tokens);
    }

    internal void StartPlayback(string deviceId, TokenEntities tokens, string currentPlaylist, int offset)
    {
      List<string> scopes = new List<string> { Scope.GetScope(Scope.ScopeType.UserModifyPlaybackState) };

      string request = $"https://api.spotify.com/v1/me/player/play?device_id={deviceId}";

      // The context URI uses the user-scoped playlist form with the stored user id, so UserId must
      // be set; offset is a zero-based index in the playlist, as SongInfo.Position gives, and
      // playback starts at 0 ms.
      SpotifyStartPlaybackBody body = new SpotifyStartPlaybackBody
      {
        context_uri = "spotify:user:" + tokens.UserId + ":playlist:" + currentPlaylist,
        offset = new Offset
        {
          position = offset
        },
        position_ms = 0
      };

      PutData(request, scopes, body, tokens);
    }

    internal void SetRepeatMode(bool repeat, TokenEntities tokens)
    {
      // "context" repeats the whole playlist or album; no single-track repeat is offered here.
      string onOff = repeat ? "context" : "off";

      List<string> scopes = new List<string> { Scope.GetScope(Scope.ScopeType.UserModifyPlaybackState) };
      string request = $"https://api.spotify.com/v1/me/player/repeat?state={onOff}";

      SpotifyEmpty spotifyEmpty = new SpotifyEmpty();

      PutData(request, scopes, spotifyEmpty, tokens);
    }

    internal void ToggleShuffle(bool shuffle, TokenEntities tokens)
    {
      List<string> scopes = new List<string> { Scope.GetScope(Scope.ScopeType.UserModifyPlaybackState) };
      // The bool is formatted by ToString, so the query reads state=True or state=False.
      string request = $"https://api.spotify.com/v1/me/player/shuffle?state={shuffle}";

      SpotifyEmpty spotifyEmpty = new SpotifyEmpty();

      PutData(request, scopes, spotifyEmpty, tokens);
    }

      internal void ResumePlayback(string deviceId, TokenEntities tokens)
      {
        List<string> scopes = new List<string> { Scope.GetScope(Scope.ScopeType.UserModifyPlaybackState) };

        // Sends no context or offset, unlike StartPlayback, so only the device is named.
        string request = $"https://api.spotify.com/v1/me/player/play?device_id={deviceId}";

        SpotifyEmpty emptyBody = new SpotifyEmpty();

        PutData(request, scopes, emptyBody, tokens);
      }

    internal void PausePlayback(string deviceId, TokenEntities tokens)
    {
      List<string> scopes = new List<string> { Scope.GetScope(Scope.ScopeType.UserModifyPlaybackState) };

      string request = "https://api.spotify.com/v1/me/player/pause";

      // The device id is optional; an empty one leaves the query off.
      if (!string.IsNullOrEmpty(deviceId))
      {
        request += $"?device_id={deviceId}";
      }
      
      SpotifyEmpty emptyBody = new SpotifyEmpty();

      PutData(request, scopes, emptyBody, tokens);
    }

    internal void SkipToPreviousSong(string deviceId, TokenEntities tokens)
    {
      List<string> scopes = new List<string> { Scope.GetScope(Scope.ScopeType.UserModifyPlaybackState) };

      string request = "https://api.spotify.com/v1/me/player/previous";

      if (!string.IsNullOrEmpty(deviceId))
      {
        request += $"?device_id={deviceId}";
      }

      // Previous and next go through PostData with no body, while the other player commands use
      // PutData.
      PostData(request, scopes, tokens);
    }

    internal void SkipToNextSong(string deviceId, TokenEntities tokens)
    {
      List<string> scopes = new List<string> { Scope.GetScope(Scope.ScopeType.UserModifyPlaybackState) };

      string request = "https://api.spotify.com/v1/me/player/next";

      if (!string.IsNullOrEmpty(deviceId))
      {
        request += $"?device_id={deviceId}";
      }

      PostData(request, scopes, tokens);
    }

    internal UserProfile GetUserProfile(TokenEntities tokens)
    {
      List<string> scopes = new List<string> { Scope.GetScope(Scope.ScopeType.UserReadPrivate) , Scope.GetScope(Scope.ScopeType.UserReadEmail) };

      string request = "https://api.spotify.com/v1/me";
      SpotifyUserProfile profile = GetData<SpotifyUserProfile>(request, scopes, tokens);
      // A failed request becomes an exception here, which stops CreateConfiguration before it
      // saves.
      if (profile == null)
        throw new WebException("The user's profile could not be read");

      return new UserProfile
      {
        CountryCode = profile.country,
        DisplayName = profile.display_name,
        Id = profile.id
      };
    }

    /// <summary>
    /// Joins names as "A, B &amp; C" for three artists and "A &amp; B" for two; one artist returns
    /// its name alone, and an empty array gives an empty string.
    /// </summary>
    private string GetArtists(Artist[] artists)
    {
      if (artists.Length == 1)
      {
        return artists[0].name;
      }
      else
      {
        string name = string.Empty;

        foreach (Artist a in artists)
        {
          // Compares references, matching the last and second-to-last array entries.
          if (a == artists[artists.Length - 1])
          {
            name += a.name;
          }
          else if (a == artists[artists.Length - 2])
          {
            name += string.Format("{0} & ", a.name);
          }
          else
          {
            name += string.Format("{0}, ", a.name);
          }
        }

        return name;
      }
    }

    /// <summary>
    /// Same joining for the queue's artist type.
    /// </summary>
    private string GetArtists(ItemArtist[] artists)
    {
      if (artists.Length == 1)
      {
        return artists[0].name;
      }
      else
      {
        string name = string.Empty;

        foreach (var a in artists)
        {
          if (a == artists[artists.Length - 1])
          {
            name += a.name;
          }
          else if (a == artists[artists.Length - 2])
          {
            name += string.Format("{0} & ", a.name);
          }
          else
          {
            name += string.Format("{0}, ", a.name);
          }
        }

        return name;
      }
    }

    /// <summary>
    /// Picks a cover between 251 and 349 pixels wide, else the first image; for example, widths
    /// 640, 300 and 64 choose the 300 one. No images gives an empty string without calling the
    /// string overload.
    /// </summary>
    private string GetImage(Image[] images)
    {
      if (images.Length == 0)
      {
        return string.Empty;
      }

      foreach (var i in images)
      {
        // The first match in array order wins.
        if (i.width > 250 && i.width < 350)
        {
          return GetImage(i.url);
        }
      }

      return GetImage(images[0].url);
    }
  }
}
