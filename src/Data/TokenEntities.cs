/*
 * What the Web API calls need for one user: app credentials, the authorization code, the issued
 * tokens and the profile, stored as JSON by TokenService.
 */
using System;
using System.Runtime.Serialization;

namespace SpotyPortal.Data
{
  [DataContract]
  internal class TokenEntities
  {
    [DataMember]
    public string UserId { get; set; }
    [DataMember]
    public string UserName { get; set; }
    [DataMember]
    public string CountryCode { get; set; }
    [DataMember]
    public string ClientId { get; set; }
    [DataMember]
    public string ClientSecret { get; set; }
    [DataMember]
    public string AuthorizationToken { get; set; }
    [DataMember]
    public string AccessToken { get; set; }
    [DataMember]
    public string RefreshToken { get; set; }
    [DataMember]
    public string TokenType { get; set; }
    [DataMember]
    public string Scope { get; set; }
    [DataMember]
    public int ExpiresIn { get; set; }
    /// <summary>
    /// Local time the tokens arrived; with ExpiresIn, in seconds, it sets the refresh deadline.
    /// </summary>
    [DataMember]
    public DateTime CreationTime { get; set; }
  }
}
