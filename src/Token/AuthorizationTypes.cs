/*
 * Groups constant strings naming authorization flow kinds, read through the struct's name.
 */
namespace SpotyPortal.Token
{
    public struct AuthorizationTypes
    {
		public const string AuthorizationFlow = "code";
		public const string ImplicitGrant = "token";
		public const string ClientCredentials = "";
    }
}
