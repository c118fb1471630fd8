/*
 * Keeps the one set of tokens the Web API calls need and talks to the Spotify accounts service to
 * get and renew them. CreateConfiguration does the first setup: it swaps the authorization code
 * for tokens, reads the user's profile with them and writes everything to tokens.json. Afterwards
 * the Tokens getter loads that file lazily, GetTimeLeftForSpotifyTokens tells a waiting thread
 * when to call UpdateTokens, and each refresh is written back to disk. tokenLock serializes the
 * lazy load and the refresh.
 */
using System.Net;
using System.IO;
using System.Text;
using SpotyPortal.Data;
using System;
using System.Runtime.Serialization.Json;
using SpotyPortal.Data.SpotifyClasses;
using SpotyPortal.Token;
using SpotyPortal.WebServices;
using MediaPortal.Configuration;

namespace SpotyPortal.DomainServices
{
  internal class TokenService
  {
    private SpotifyFunctions spotifyFunctions;
    public TokenService(SpotifyFunctions spotifyFunctions)
    {
      this.spotifyFunctions = spotifyFunctions;
    }

    private readonly object tokenLock = new object();
    /// <summary>
    /// Null until the getter loads it or CreateAccessToken sets it; later reads return this same
    /// object, which refreshes change in place.
    /// </summary>
    private TokenEntities tokens;

    public TokenEntities Tokens
    {
      get
      {
        lock (tokenLock)
        {
          if (tokens == null)
          {
            tokens = new TokenEntities();

            // Reads the file under %PROGRAMDATA%, while SaveTokens builds its path from
            // MediaPortal's config folder.
            string configPath = Environment.ExpandEnvironmentVariables(Path.Combine("%PROGRAMDATA%", @"Team MediaPortal\MediaPortal\SpotyPortal\tokens.json"));

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(TokenEntities));
            // If the file can't be opened the exception reaches the caller, but tokens already
            // holds the empty object set above, so later reads return that without trying the file
            // again.
            using (FileStream fs = File.OpenRead(configPath))
            {
              tokens = (TokenEntities)ser.ReadObject(fs);
            }
          }
          return tokens;
        }
      }

      set
      {
        tokens = value;
      }
    }

    internal void CreateConfiguration(TokenEntities tokens, string redirectUri)
    {
      // Must run first: the profile request below needs the access token this fills in.
      CreateAccessToken(tokens, redirectUri);

      // Throws WebException when the profile can't be read, so nothing is saved then.
      UserProfile profile = spotifyFunctions.GetUserProfile(tokens);
      tokens.UserId = profile.Id;
      tokens.UserName = profile.DisplayName;
      tokens.CountryCode = profile.CountryCode;

      SaveTokens();
    }

    /// <summary>
    /// Replaces the held tokens with inTokens; on failure the error is written to the console and
    /// thrown again, so nothing is saved.
    /// </summary>
    internal void CreateAccessToken(TokenEntities inTokens, string redirectUri)
    {
      tokens = inTokens;

      // HTTP Basic credentials: Base64 of clientId:clientSecret encoded as UTF-8.
      string base64Authorization = Convert.ToBase64String(Encoding.UTF8.GetBytes(tokens.ClientId + ":" + tokens.ClientSecret));

      try
      {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://accounts.spotify.com/api/token");
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        request.Accept = "application/json";
        request.Headers.Add("Authorization: Basic " + base64Authorization);

        // Exchanges the one-time authorization code; both values go into the body unencoded.
        string postData = string.Format("grant_type=authorization_code&code={0}&redirect_uri={1}", tokens.AuthorizationToken, redirectUri);

        byte[] data = ASCIIEncoding.ASCII.GetBytes(postData);
        request.ContentLength = data.Length;
        using (Stream requestStream = request.GetRequestStream())
          requestStream.Write(data, 0, data.Length);

        using (Stream responseStream = request.GetResponse().GetResponseStream())
        {
          DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(SpotifyToken));
          SpotifyToken response = (SpotifyToken)ser.ReadObject(responseStream);

          tokens.AccessToken = response.access_token;
          tokens.RefreshToken = response.refresh_token;
          tokens.TokenType = response.token_type;
          tokens.Scope = response.scope;
          tokens.ExpiresIn = response.expires_in;
          tokens.CreationTime = DateTime.Now;
        }
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
        throw;
      }
    }

    public int GetTimeLeftForSpotifyTokens()
    {
      TokenEntities t = Tokens;
      // Milliseconds until 200 seconds before expiry, clamped to the int range. Example: ExpiresIn
      // 3600 and created at 10:00:00; asked at 10:50:00 this gives (3400 - 3000) s = 400000 ms,
      // and asked at 10:58:00 it gives -80000, which CheckingToUpdateTokens takes as refresh now.
      return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, t.CreationTime.AddSeconds(t.ExpiresIn - 200).Subtract(DateTime.Now).TotalMilliseconds));
    }

    public void UpdateTokens()
    {
      lock (tokenLock)
      {
        // Reads the field, not the Tokens getter, so the tokens must be loaded first; the whole
        // refresh and save run under tokenLock.
        string refreshToken = tokens.RefreshToken;
        string clientId = tokens.ClientId;
        string clientSecret = tokens.ClientSecret;

        string base64Authorization = Convert.ToBase64String(Encoding.UTF8.GetBytes(clientId + ":" + clientSecret));

        HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://accounts.spotify.com/api/token");
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        request.Accept = "application/json";
        request.Headers.Add("Authorization: Basic " + base64Authorization);

        string postData = string.Format("grant_type=refresh_token&refresh_token={0}", refreshToken);

        byte[] data = ASCIIEncoding.ASCII.GetBytes(postData);
        request.ContentLength = data.Length;
        using (Stream requestStream = request.GetRequestStream())
          requestStream.Write(data, 0, data.Length);

        using (Stream responseStream = request.GetResponse().GetResponseStream())
        {
          DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(SpotifyToken));
          SpotifyToken response = (SpotifyToken)ser.ReadObject(responseStream);

          tokens.AccessToken = response.access_token;
          tokens.TokenType = response.token_type;
          tokens.Scope = response.scope;
          tokens.ExpiresIn = response.expires_in;
          tokens.CreationTime = DateTime.Now;
          // The response may carry no new refresh token; the old one is then kept.
          if (response.refresh_token != null)
          {
            tokens.RefreshToken = response.refresh_token;
          }
        }

        // Persists every refresh, including any replaced refresh token.
        SaveTokens();
      }
    }

    private void SaveTokens()
    {
      string configPath = Path.Combine(Config.GetFolder(Config.Dir.Config), @"SpotyPortal\tokens.json");
      DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(TokenEntities));

      if (!Directory.Exists(Path.GetDirectoryName(configPath)))
      {
        Directory.CreateDirectory(Path.GetDirectoryName(configPath));
      }

      // File.Create overwrites an existing file; the directory check above keeps the first save
      // from failing.
      using (FileStream fs = File.Create(configPath))
      {
        ser.WriteObject(fs, tokens);
      }
    }
  }
}
