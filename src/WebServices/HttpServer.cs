/*
 * Runs a one-shot local HTTP listener that receives the redirect of Spotify's authorization-code
 * login. The caller passes a callback and the redirect URI, calls Run to listen on that URI's
 * host, opens the browser with CallAuthorizationEndPoint, then blocks in Wait. Wait returns once
 * the response thread has answered one request carrying the right state value, or has failed. The
 * random state created per instance goes into the authorize URL and must come back unchanged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using MediaPortal.Configuration;
using SpotyPortal.Data;
using SpotyPortal.Token;

namespace SpotyPortal.WebServices
{
  internal class HttpServer
  {
    private readonly HttpListener httpListener;
    private readonly ManualResetEvent resetEvent;
    private readonly AuthTokenDelegate authTokenCallback;
    private readonly string httpPrefix;
    private readonly string state;
    private string redirectUri;
    private Thread responseThread;
    public delegate void AuthTokenDelegate(string authToken);

    public HttpServer(AuthTokenDelegate authTokenDelegate, string inRedirectUri)
    {
      redirectUri = inRedirectUri;
      Uri uri = new Uri(redirectUri);
      // HttpListener prefixes need a trailing slash. Using only scheme and authority means any
      // path on that host reaches the listener.
      httpPrefix = uri.Scheme + "://" + uri.Authority + "/";
      authTokenCallback = authTokenDelegate;
      state = CreateState();
      httpListener = new HttpListener();
      resetEvent = new ManualResetEvent(false);
    }

    internal void Wait()
    {
      resetEvent.WaitOne();
    }

    internal void Run()
    {
      httpListener.Prefixes.Add(httpPrefix);
      httpListener.Start();

      responseThread = new Thread(ResponseThread);
      responseThread.Start();
    }

    internal void CallAuthorizationEndPoint(TokenEntities tokens)
    {
      string[] scopes = Scope.GetAllScopes();
      string scopesString = string.Join("%20", scopes); //whitespace is %20 in URL
      // Scopes are joined with %20, and the scope parameter is left out when there are none. The
      // instance's state is appended so the redirect can be matched.
      string url = string.Format("https://accounts.spotify.com/authorize/?client_id={0}&response_type={1}&redirect_uri={2}" + (scopes.Length == 0 ? "" : "&scope=" + scopesString) + "&state=" + state, tokens.ClientId, AuthorizationTypes.AuthorizationFlow, redirectUri);
      // Mono on Unix cannot open a URL itself; xdg-open is the command it would have used.
      if (Environment.OSVersion.Platform == PlatformID.Unix)
        Process.Start("xdg-open", url);
      else
        Process.Start(url);
    }

    private static string CreateState()
    {
      // 16 random bytes become 32 hex characters once BitConverter's dashes are removed.
      byte[] bytes = new byte[16];
      using (var rng = new RNGCryptoServiceProvider())
      {
        rng.GetBytes(bytes);
      }
      return BitConverter.ToString(bytes).Replace("-", string.Empty);
    }

    internal void Close()
    {
      // The response thread is stopped and joined before the listener is aborted.
      responseThread.Abort();
      responseThread.Join();
      responseThread = null;
      httpListener.Abort();
    }

    private void ResponseThread()
    {
      try
      {
        while (true)
        {
          HttpListenerContext context = httpListener.GetContext();
          HttpListenerRequest request = context.Request;
          // A request without the matching state gets 400 and the loop keeps waiting for the real
          // redirect.
          if (!string.Equals(request.QueryString["state"], state, StringComparison.Ordinal))
          {
            context.Response.StatusCode = 400;
            context.Response.KeepAlive = false;
            context.Response.Close();
            continue;
          }
          string code = request.QueryString["code"];
          // The callback only fires when a code is present. A redirect without one still gets the
          // page and releases Wait.
          if (code != null)
            authTokenCallback(code);
          string responseString = File.ReadAllText(Path.Combine(Config.GetFolder(Config.Dir.Config), @"SpotyPortal\SpotyPortal.html"));
          byte[] buffer = Encoding.UTF8.GetBytes(responseString);
          context.Response.OutputStream.Write(buffer, 0, buffer.Length);
          context.Response.KeepAlive = false;
          context.Response.Close();
          resetEvent.Set();
          return;
        }
      }
      catch (Exception ex)
      {
        // Setting the event here as well means Wait returns even when listening fails or the
        // thread is aborted.
        resetEvent.Set();
      }
    }
  }
}
