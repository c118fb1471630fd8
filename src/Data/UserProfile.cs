/*
 * The user's id, country and display name from the profile request.
 */
namespace SpotyPortal.Data
{
  internal class UserProfile
  {
    public string Id { get; set; }
    public string CountryCode { get; set; }
    public string DisplayName { get; set; }
  }
}
