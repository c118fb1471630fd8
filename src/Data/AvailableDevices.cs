/*
 * Plain holders for a playback device's id, name, active flag and volume, and for the playing
 * track's progress and playing flag.
 */
namespace SpotyPortal.Data
{
  internal class AvailableDevices
  {
    public string Id { get; set; }
    public string Name { get; set; }
    public bool IsActive { get; set; }
    public int VolumePercent { get; set; }
  }

  public class CurrentPlayingTrack
  {
    public string Id { get; set; }
    public int ProgressMilliseconds { get; set; }
    public bool IsPlaying { get; set; }
  }
}
