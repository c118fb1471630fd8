/*
 * Event data handing the polled playing track to SongAndTimeUpdate handlers.
 */
using System;
using SpotyPortal.Data;

namespace SpotyPortal.DomainServices
{
  public class SongAndTimeUpdateEventArgs: EventArgs
  {
    internal UpdatedSongInfo CurrentPlayingTrack { get; set; }
  }
}
