/*
 * Defines a type without properties, for responses whose content isn't needed.
 */
namespace SpotyPortal.Data.SpotifyClasses
{
    internal class SpotifyEmpty
    {
        public SpotifyEmpty()
        {

        }
    }
}
