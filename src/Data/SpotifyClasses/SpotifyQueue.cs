/*
 * Holds the currently playing item together with the array of queued entries.
 */
using System.Collections.Generic;

namespace SpotyPortal.Data.SpotifyClasses
{
    public class SpotifyQueue
    {
        public Currently_Playing currently_playing { get; set; }
        public Queue[] queue { get; set; }
    }
}
