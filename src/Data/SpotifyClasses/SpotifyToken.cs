/*
 * Maps the token response with DataContract serialization: only DataMember properties are read or
 * written, under the JSON key names. Per OAuth, expires_in counts seconds.
 */
using System.Runtime.Serialization;

namespace SpotyPortal.Data.SpotifyClasses
{
    [DataContract]
    internal class SpotifyToken
    {
        [DataMember]
        public string access_token { get; set; }
        [DataMember]
        public string token_type { get; set; }
        [DataMember]
        public string scope { get; set; }
        [DataMember]
        public int expires_in { get; set; }
        [DataMember]
        public string refresh_token { get; set; }

    }

}
