/*
 * Selects the list shown; Playlists, the first member, is the default value.
 */
namespace SpotyPortal.Data
{
    public enum ListState
    {
        Playlists,
        Songs,
    }
}
