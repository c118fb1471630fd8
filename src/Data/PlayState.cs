/*
 * Tracks playback locally; Stop is the default, so nothing plays initially.
 */
namespace SpotyPortal.Data
{
    public enum PlayState
    {
        Stop,
        Play,
        Pause,
    }
}
