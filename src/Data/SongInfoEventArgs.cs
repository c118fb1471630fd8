/*
 * Event data carrying the latest state of the playing track.
 */
using System;

namespace SpotyPortal.Data
{
  class SongInfoEventArgs: EventArgs
  {
    public UpdatedSongInfo CurrentPlayingTrack { get; set; }
  }
}
