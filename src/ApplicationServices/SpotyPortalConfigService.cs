/*
 * Runs the one-time Spotify authorization and prepares the plugin's folders. Authorize stores the
 * client ID and secret in a TokenEntities object. It then starts an HttpServer whose callback
 * writes the received authorization token into that same object, opens the authorization endpoint,
 * waits and closes the server. Finally it hands the filled tokens and the redirect address to
 * TokenService.CreateConfiguration.
 */
namespace SpotyPortal.ApplicationServices
{
    using System;
    using System.IO;

    using MediaPortal.Configuration;

    using global::SpotyPortal.Data;
    using global::SpotyPortal.DomainServices;
    using global::SpotyPortal.WebServices;

    internal class SpotyPortalConfigService
    {
        /// <summary>
        /// Shared by Authorize and AuthTokenCallback: the callback fills AuthorizationToken on the
        /// object that CreateConfiguration later reads.
        /// </summary>
        private readonly TokenEntities tokens;

        private TokenService tokenService;

        public SpotyPortalConfigService()
        {
            var spotifyFunctions = new SpotifyFunctions();
            this.tokenService = new TokenService(spotifyFunctions);
            this.tokens = new TokenEntities();
        }

        /// <summary>
        /// A null or empty inRedirectUri keeps the built-in local callback address. The same
        /// address goes to both the listener and CreateConfiguration, so the two always agree.
        /// </summary>
        internal void Authorize(String clientId, String clientSecret, string inRedirectUri = "")
        {
            var redirectUri = "http://localhost:5132/callback";
            if (!string.IsNullOrEmpty(inRedirectUri))
            {
                redirectUri = inRedirectUri;
            }
            this.tokens.ClientId = clientId;
            this.tokens.ClientSecret = clientSecret;
            var httpServer = new HttpServer(this.AuthTokenCallback, redirectUri);
            httpServer.Run();
            httpServer.CallAuthorizationEndPoint(this.tokens);
            httpServer.Wait();
            httpServer.Close();
            // Runs only after the listener is closed, so it uses whatever token AuthTokenCallback
            // stored while the server ran.
            this.tokenService.CreateConfiguration(this.tokens, redirectUri);
        }

        /// <summary>
        /// Passed to HttpServer as a delegate; it is the only place the authorization token is set.
        /// </summary>
        private void AuthTokenCallback(string authToken)
        {
            this.tokens.AuthorizationToken = authToken;
        }

        internal void CreateSpotyPortalFolders()
        {
            // Both paths are a SpotyPortal subfolder under MediaPortal's Thumbs and Config
            // folders.
            var spotifyPluginThumbnailFolder = Path.Combine(Config.GetFolder(Config.Dir.Thumbs), "SpotyPortal");
            var spotifyPluginConfigFolder = Path.Combine(Config.GetFolder(Config.Dir.Config), "SpotyPortal");

            if (!File.Exists(spotifyPluginThumbnailFolder))
            {
                Directory.CreateDirectory(spotifyPluginThumbnailFolder);
            }

            if (!File.Exists(spotifyPluginConfigFolder))
            {
                Directory.CreateDirectory(spotifyPluginConfigFolder);
            }

        }

    }
}
