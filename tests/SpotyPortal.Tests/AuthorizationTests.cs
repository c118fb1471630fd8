using System;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SpotyPortal.Configuration;
using SpotyPortal.WebServices;
using Xunit;

namespace SpotyPortal.Tests
{
  [Collection("stand-ins")]
  public class AuthorizationTests
  {
    private readonly StandIns standIns;

    public AuthorizationTests(StandIns standIns)
    {
      this.standIns = standIns;
    }

    [Fact]
    public void AuthorizeWritesTheTokensAndTheUsersProfile()
    {
      standIns.Authorize();

      // ReadTokens deserializes tokens.json, so these checks see what was persisted, not the
      // dialog's in-memory state.
      var tokens = StandIns.ReadTokens();
      Assert.Equal("lena.berg", tokens.UserId);
      Assert.Equal("Lena Berg", tokens.UserName);
      Assert.Equal("SE", tokens.CountryCode);
      Assert.Equal("spotyportal-example", tokens.ClientId);
      Assert.Equal(3600, tokens.ExpiresIn);
      Assert.NotNull(tokens.RefreshToken);
      using (var client = new WebClient())
      {
        // Calling the profile endpoint with the saved token proves the server accepts that token,
        // not merely that some string was written.
        client.Headers.Add("Authorization", "Bearer " + tokens.AccessToken);
        Assert.Contains("lena.berg", client.DownloadString("https://api.spotify.com/v1/me"));
      }
    }

    [Fact]
    public void AFailedCodeExchangeFailsTheAuthorizationAndKeepsTheSavedTokens()
    {
      using (var dialog = new ConfigurationWindow())
      {
        dialog.Show();
        dialog.Controls["clientIdTextBox"].Text = "spotyportal-example";
        dialog.Controls["clientSecretTextBox"].Text = "example-secret";
        var authorize = (Button) dialog.Controls["authorizeButton"];
        // The first click, with the right secret, writes a baseline tokens file to compare against
        // after the failing click.
        authorize.PerformClick();
        var saved = StandIns.ReadTokens();
        dialog.Controls["clientSecretTextBox"].Text = "wrong-secret";

        // PerformClick runs the handler synchronously, so the WebException from the rejected code
        // exchange surfaces inside this lambda.
        Assert.Throws<WebException>(() => authorize.PerformClick());
        // Neither the new secret nor new tokens were written by the failed attempt.
        Assert.Equal("example-secret", StandIns.ReadTokens().ClientSecret);
        Assert.Equal(saved.AccessToken, StandIns.ReadTokens().AccessToken);
      }
    }

    [Fact]
    public void TheCallbackTakesOnlyTheRightStateAndADeniedSignInEndsTheWaitWithoutAToken()
    {
      string code = "none";
      var server = new HttpServer(c => code = c, "http://localhost:5132/callback");
      // The state field is private and is read by reflection, because a callback is accepted only
      // if it echoes this value.
      string state = (string) typeof(HttpServer).GetField("state", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(server);
      server.Run();
      var wait = new Thread(server.Wait);
      wait.Start();

      // A wrong state gets 400, and Join(300) returning false shows that Wait is still blocked.
      Assert.Equal(400, Status("http://localhost:5132/callback?code=forged&state=WRONG"));
      Assert.False(wait.Join(300));
      // A denial with the right state gets 200 and ends Wait, but the callback is never invoked,
      // so code keeps "none".
      Assert.Equal(200, Status("http://localhost:5132/callback?error=access_denied&state=" + state));
      Assert.True(wait.Join(5000));
      Assert.Equal("none", code);
      server.Close();
    }

    /// <summary>
    /// WebRequest throws on 4xx and 5xx, so the status is read from the exception's response. The
    /// filter lets failures with no response at all propagate.
    /// </summary>
    private static int Status(string url)
    {
      try
      {
        using (var response = (HttpWebResponse) WebRequest.Create(url).GetResponse())
          return (int) response.StatusCode;
      }
      catch (WebException e) when (e.Response != null)
      {
        return (int) ((HttpWebResponse) e.Response).StatusCode;
      }
    }
  }
}
