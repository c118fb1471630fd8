/*
 * Has no properties, so a linked_from value carries no data into it.
 */
namespace SpotyPortal.Data.SpotifyClasses
{
    public class Linked_From
    {
        public Linked_From()
        {
            
        }
    }
}
