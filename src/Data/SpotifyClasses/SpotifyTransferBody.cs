namespace SpotyPortal.Data.SpotifyClasses
{
    /// <summary>
    /// Request body for moving playback; holds an array even for a single device.
    /// </summary>
    public class SpotifyTransferBody
    {
        public string[] device_ids { get; set; } // The ID of the device on which playback should be started/transferred
    }
}
