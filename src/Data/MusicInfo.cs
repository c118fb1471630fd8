/*
 * The app's own music entries, which SpotifyFunctions fills from Web API responses. Songs and
 * playlists share IMusicInfo so one list can hold both, PlaybackState carries the repeat, shuffle
 * and playing flags, and MusicInfoList pairs such a list with a ListState.
 */
using System.Collections.Generic;

namespace SpotyPortal.Data
{
  internal class MusicInfoList
  {
    public ListState State { get; set; }
    public List<IMusicInfo> MusicInfo { get; set; }
  }

  internal class SongInfo : IMusicInfo
  {
    public string Id { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Track length in milliseconds, copied from duration_ms; playlists set it to 0.
    /// </summary>
    public ulong Duration { get; set; }

    public string Artist { get; set; }
    public string AlbumTitle { get; set; }
    public string Year { get; set; }

    public string ImagePath { get; set; }

    /// <summary>
    /// Zero-based position in the playlist itself, counting the tracks that the list skips.
    /// </summary>
    public int Position { get; set; }
  }

  internal class PlaylistInfo : IMusicInfo
  {
    public string Id { get; set; }

    public string Name { get; set; }

    public string Owner { get; set; }

    public ulong Duration { get; set; }

    public string ImagePath { get; set; }
  }

  internal class PlaybackState
  {
    public bool Repeat { get; set; }
    public bool Shuffle { get; set; }
    public bool Playing { get; set; }
  }
}
