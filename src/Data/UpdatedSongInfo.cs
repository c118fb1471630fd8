/*
 * A song plus live player state: progress, whether it plays, and the next queued track.
 */
namespace SpotyPortal.Data
{
  internal class UpdatedSongInfo: SongInfo
  {
    public UpdatedSongInfo()
    {

    }

    /// <summary>
    /// Copies the song's fields but not Position, which stays 0.
    /// </summary>
    public UpdatedSongInfo(SongInfo songInfo)
    {
      Id = songInfo.Id;
      Name = songInfo.Name;
      Duration = songInfo.Duration;
      Artist = songInfo.Artist;
      AlbumTitle = songInfo.AlbumTitle;
      Year = songInfo.Year;
      ImagePath = songInfo.ImagePath;
    }
    public int ProgressMilliseconds { get; set; }
    public bool IsPlaying { get; set; }
    public string NextArtist { get; set; }
    public string NextSong { get; set; }
  }
}
