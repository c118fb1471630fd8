/*
 * Backs the plugin's screen, switching between the user's playlists and one playlist's songs and
 * caching both lists. The GUI calls OnPageLoad, OnClickedInList and OnActionPreviousMenu, and the
 * method used depends on listState. Playback, repeat, shuffle and skip requests go to
 * SpotifyFunctions with tokens from TokenService. Two threads run ThreadService loops, one for
 * token refresh and one for song progress, and progress is forwarded through SongAndTimeUpdate.
 * Leaving the playlist view or calling Exit stops playback and the token thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SpotyPortal.ApplicationServices
{


    using global::SpotyPortal.Data;
    using global::SpotyPortal.DomainServices;
    using global::SpotyPortal.WebServices;

    internal class SpotyPortalService
    {
        private readonly SpotifyFunctions spotifyFunctions;

        private readonly TokenService tokenService;

        private ThreadService threadService;

        /// <summary>
        /// Playlist cache keyed by playlist id. It is fetched only while empty, and a playlist's
        /// Duration is filled in once its songs are loaded.
        /// </summary>
        private Dictionary<string, IMusicInfo> playlistList = new Dictionary<string, IMusicInfo>();

        /// <summary>
        /// Song lists keyed by playlist id and never cleared, so each playlist's songs are fetched
        /// at most once per instance.
        /// </summary>
        private readonly Dictionary<string, List<IMusicInfo>> songList = new Dictionary<string, List<IMusicInfo>>();

        /// <summary>
        /// The playlist the user selected or is viewing; it becomes currentPlayingPlaylistId only
        /// when StartPlayingSong runs.
        /// </summary>
        private String currentShownPlaylistId = string.Empty;

        private String currentSongId = string.Empty;

        private String currentPlayingPlaylistId = string.Empty;

        /// <summary>
        /// Stays empty until StartPlayingSong finds a device named like this machine, and keeps its
        /// old value if none matches.
        /// </summary>
        private String deviceId = string.Empty;

        /// <summary>
        /// Defaults to Playlists, the enum's first member, so the first OnPageLoad lists playlists.
        /// </summary>
        private ListState listState;

        private PlayState playState;

        /// <summary>
        /// Handed to ThreadService too, and held here while playback is transferred and started.
        /// </summary>
        private readonly object playbackLock = new object();

        private int currentPlaylistIndex;

        private SongInfo currentShownSongInfo;

        private int currentSongIndex;

        private SongInfo currentPlayingSongInfo;

        //threading

        private Thread updateTokenThread;

        private CancellationTokenSource tokenSource;

        private CancellationToken cancelToken;

        /// <summary>
        /// Null means no progress thread is running; StartSongAndTimeUpdateThread tests this and
        /// StopSongAndTimeUpdateThread resets it.
        /// </summary>
        private Thread updateSongAndTimeThread;

        private CancellationTokenSource updateSongAndTimeSource;

        private CancellationToken updateSongAndTimeCancelToken;

        internal event EventHandler<SongInfoEventArgs> SongAndTimeUpdate;

        public SpotyPortalService()
        {
            this.spotifyFunctions = new SpotifyFunctions();
            this.tokenService = new TokenService(this.spotifyFunctions);
            this.threadService = new ThreadService(this.tokenService, this.spotifyFunctions, this.playbackLock);
            // Subscribed before any thread exists, so no progress update can be missed.
            this.threadService.SongAndTimeUpdate += this.SongAndTimeIsUpdated;
        }

        /// <summary>
        /// Updates without a current track are dropped and never reach SongAndTimeUpdate.
        /// </summary>
        private void SongAndTimeIsUpdated(object sender, SongAndTimeUpdateEventArgs updateEventArgs)
        {
            var updatedTrackInfo = updateEventArgs.CurrentPlayingTrack;
            if (updatedTrackInfo != null)
            {
                this.SongAndTimeUpdate?.Invoke(this, new SongInfoEventArgs { CurrentPlayingTrack = updatedTrackInfo });
            }
        }

        /// <summary>
        /// In the playlist view this opens the playlist recorded by UpdateCurrentPlaylist. In the
        /// song view it returns null and nothing changes.
        /// </summary>
        internal MusicInfoList OnClickedInList()
        {
            if (this.listState == ListState.Playlists)
            {
                return this.GetPlayListItems(this.currentShownPlaylistId);
            }

            return null;
        }

        /// <summary>
        /// Backing out of the playlist view leaves the plugin: playback and token refresh stop and
        /// null is returned. From the song view it returns to the playlists.
        /// </summary>
        internal MusicInfoList OnActionPreviousMenu()
        {
            if (this.listState == ListState.Playlists)
            {
                this.CleanUp();
                return null;
            }
            return this.GetCurrentUsersPlayList();
        }

        private void CleanUp()
        {
            if (this.playState != PlayState.Stop)
            {
                this.StopPlayingSong();
            }

            this.StopTokensSurveillanceThread();
        }

        /// <summary>
        /// Rebuilds whichever view was last shown, using the caches.
        /// </summary>
        internal MusicInfoList OnPageLoad()
        {
            if (this.listState == ListState.Playlists)
            {
                return this.GetCurrentUsersPlayList();
            }

            return this.GetPlayListItems(this.currentShownPlaylistId);
        }

        private MusicInfoList GetPlayListItems(string playlistId)
        {
            var musicInfoList = new MusicInfoList();
            this.currentShownPlaylistId = playlistId;

            // First request only: GetPlaylistItems returns a dictionary keyed by playlist id, and
            // its durations are summed. For example, two tracks of 180000 and 200000 give 380000.
            if (!this.songList.ContainsKey(playlistId))
            {
                var playlistItems = this.spotifyFunctions.GetPlaylistItems(this.tokenService.Tokens, playlistId);
                this.songList.Add(playlistId, playlistItems[playlistId]);
                ulong playlistDuration = 0;
                foreach (IMusicInfo playlistItem in playlistItems[playlistId])
                {
                    playlistDuration = playlistDuration + playlistItem.Duration;
                }

                // Requires the id to be in playlistList already, which holds when it was picked
                // from the playlist view.
                this.playlistList[playlistId].Duration = playlistDuration;
            }

            this.listState = ListState.Songs;

            musicInfoList.State = this.listState;
            musicInfoList.MusicInfo = this.songList[playlistId];
            return musicInfoList;
        }

        /// <summary>
        /// When Spotify is already playing, progress reporting starts and playState becomes Play,
        /// so the next PlayPausePlayingSong pauses. Null is returned unchanged.
        /// </summary>
        internal PlaybackState GetPlaybackState()
        {
            var tokens = this.tokenService.Tokens;
            var playbackState = this.spotifyFunctions.GetPlaybackState(tokens);
            if (playbackState != null)
            {
                if (playbackState.Playing)
                {
                    this.StartSongAndTimeUpdateThread();
                    this.playState = PlayState.Play;
                }
            }

            return playbackState;
        }

        internal void StartTokensSurveillanceThread()
        {
            // A negative time left means the tokens have expired, so they are refreshed
            // synchronously before the refresh loop starts.
            if (this.tokenService.GetTimeLeftForSpotifyTokens() < 0)
            {
                this.tokenService.UpdateTokens();
            }

            // A new source is made on each start, and the thread's lambda reads cancelToken.
            this.tokenSource = new CancellationTokenSource();
            this.cancelToken = this.tokenSource.Token;
            this.updateTokenThread = new Thread(() => this.threadService.CheckingToUpdateTokens(this.cancelToken));
            this.updateTokenThread.Start();
        }

        /// <summary>
        /// Cancel asks the loop to end, and Join blocks until it does.
        /// </summary>
        internal void StopTokensSurveillanceThread()
        {
            if (this.updateTokenThread != null)
            {
                this.tokenSource.Cancel();     
                this.updateTokenThread?.Join();
            }
        }

        private MusicInfoList GetCurrentUsersPlayList()
        {
            var musicInfoList = new MusicInfoList();
            // Fetched only when the cache is null or empty. Each call re-sorts the playlists by
            // name, because dictionary order is not kept.
            if (this.playlistList == null || this.playlistList.Count == 0)
            {
                this.playlistList = this.spotifyFunctions.GetCurrentUsersPlaylists(this.tokenService.Tokens);
            }

            this.listState = ListState.Playlists;

            musicInfoList.State = this.listState;
            musicInfoList.MusicInfo = this.playlistList.Values.OrderBy(x => x.Name).ToList();
            return musicInfoList;
        }

        internal void OnRepeatChanged(bool repeat)
        {
            var tokens = this.tokenService.Tokens;
            this.spotifyFunctions.SetRepeatMode(repeat, tokens);
        }

        internal void OnShuffleChanged(bool shuffle)
        {
            var tokens = this.tokenService.Tokens;
            this.spotifyFunctions.ToggleShuffle(shuffle, tokens);
        }

        internal SongInfo StartPlayingSong()
        {      
            var tokens = this.tokenService.Tokens;
            var myDevices = this.spotifyFunctions.GetAvailableDevices(tokens);
            var myComputer = Environment.MachineName;

            // Takes the first device whose name exactly equals Environment.MachineName.
            foreach (var device in myDevices)
            {
                if (device.Name == myComputer)
                {
                    this.deviceId = device.Id;
                    break;
                }
            }

            // The transfer, the start and the playing fields change together under the lock that
            // ThreadService also holds.
            lock (this.playbackLock)
            {
                this.spotifyFunctions.TransferPlayback(this.deviceId, tokens);
                // In the song view playback starts at the selected song's position in the playlist
                // (at the first track when no song is shown); in the playlist view it starts at the
                // first track, which is not known here.
                this.spotifyFunctions.StartPlayback(this.deviceId, tokens, this.currentShownPlaylistId, this.listState == ListState.Songs ? this.currentShownSongInfo?.Position ?? 0 : 0);
                this.currentPlayingPlaylistId = this.currentShownPlaylistId;
                // Null when playback starts from the playlist view, and that null is the return
                // value.
                this.currentPlayingSongInfo = this.listState == ListState.Songs ? this.currentShownSongInfo : null;
                this.playState = PlayState.Play;
            }

            // Started after the lock is released; it does nothing if a progress thread already
            // runs.
            this.StartSongAndTimeUpdateThread();

            return this.currentPlayingSongInfo;
        }

        /// <summary>
        /// Keeps at most one progress thread, since repeated calls while one runs do nothing.
        /// </summary>
        private void StartSongAndTimeUpdateThread()
        {
           //Init
            if (this.updateSongAndTimeThread == null)
            {       
                this.updateSongAndTimeSource = new CancellationTokenSource();
                this.updateSongAndTimeCancelToken = this.updateSongAndTimeSource.Token;
                this.updateSongAndTimeThread = new Thread(() => this.threadService.UpdatingSongAndTime(this.updateSongAndTimeCancelToken));
                this.updateSongAndTimeThread.Start();
            }
        }

        /// <summary>
        /// Cancels, waits for the loop to return, then clears the thread so the next start builds a
        /// new thread and source.
        /// </summary>
        internal void StopSongAndTimeUpdateThread()
        {
            this.updateSongAndTimeSource?.Cancel();         
            this.updateSongAndTimeThread?.Join();
            this.updateSongAndTimeThread = null;
        }

        /// <summary>
        /// Play pauses through PausePlayback and Pause resumes through ResumePlayback. Stop does
        /// nothing, so after a stop only StartPlayingSong resumes.
        /// </summary>
        internal void PlayPausePlayingSong()
        {
            switch (this.playState)
            {
                case PlayState.Stop:
                    break;
                case PlayState.Play:
                    this.spotifyFunctions.PausePlayback(this.deviceId, this.tokenService.Tokens);
                    this.playState = PlayState.Pause;
                    break;
                case PlayState.Pause:
                    this.spotifyFunctions.ResumePlayback(this.deviceId, this.tokenService.Tokens);
                    this.playState = PlayState.Play;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sends pause even if nothing was playing, then waits for the progress thread to end.
        /// </summary>
        internal void StopPlayingSong()
        {
            this.spotifyFunctions.PausePlayback(this.deviceId, this.tokenService.Tokens);
            this.playState = PlayState.Stop;
            this.StopSongAndTimeUpdateThread();
        }

        internal void SkipToNextSong()
        {
            this.spotifyFunctions.SkipToNextSong(this.deviceId, this.tokenService.Tokens);
        }

        internal void SkipToPreviousSong()
        {
            this.spotifyFunctions.SkipToPreviousSong(this.deviceId, this.tokenService.Tokens);
        }

        /// <summary>
        /// Only records the selection, and forgets the song shown of another playlist; nothing is
        /// fetched until the next click or page load.
        /// </summary>
        internal void UpdateCurrentPlaylist(string playListId, int selectedListItemIndex)
        {
            this.currentShownPlaylistId = playListId;
            this.currentPlaylistIndex = selectedListItemIndex;
            this.currentShownSongInfo = null;
        }

        /// <summary>
        /// songInfo must not be null, because its Id is read.
        /// </summary>
        internal void UpdateCurrentSong(SongInfo songInfo, int selectedListItemIndex)
        {
            this.currentShownSongInfo = songInfo;
            this.currentSongId = songInfo.Id;
            this.currentSongIndex = selectedListItemIndex;
        }

        /// <summary>
        /// Runs the same stop sequence as backing out of the playlist view.
        /// </summary>
        internal void Exit()
        {
            this.CleanUp();

            
        }
    }
}
