/*
 * Defines the shared shape of playlist and song entries, whose durations the service sums.
 */
namespace SpotyPortal.Data
{
    internal interface IMusicInfo
    {
        string Id { get; set; }
        string Name { get; set; }
        ulong Duration { get; set; }
        string ImagePath { get; set; }
    }

}
