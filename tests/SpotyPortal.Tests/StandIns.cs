/*
 * Builds the shared test environment once per process. It finds stubs/bin by walking up from the
 * output folder, puts it first on PATH, points PROGRAMDATA at a new temp folder, starts a
 * SpotifyServer on port 5181 and copies the callback page into the plug-in's config folder. Tests
 * drive authorization through Authorize and inspect the result through ReadTokens. Parallelization
 * is off for the whole assembly because environment variables, fixed ports and the tokens file are
 * process-wide.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using SpotifyStub;
using SpotyPortal.Configuration;
using SpotyPortal.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpotyPortal.Tests
{
  /// <summary>
  /// The Spotify stand-in on 127.0.0.1, the browser stand-in on PATH, a fresh PROGRAMDATA folder
  /// and the plug-in's callback page put in place as its installation does.
  /// </summary>
  public class StandIns
  {
    private static SpotifyServer server;

    public StandIns()
    {
      // The static field makes any later construction return early and reuse the running server
      // and folders.
      if (server != null)
        return;
      string root = AppDomain.CurrentDomain.BaseDirectory;
      // Each pass moves one folder up. If no stubs/bin exists, GetDirectoryName eventually yields
      // null and Path.Combine throws ArgumentNullException.
      while (!Directory.Exists(Path.Combine(root, "stubs", "bin")))
        root = Path.GetDirectoryName(root);
      // The ":" separator follows the Unix PATH format.
      Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
      // A GUID-named folder gives every run an empty PROGRAMDATA.
      Environment.SetEnvironmentVariable("PROGRAMDATA", Path.Combine(Path.GetTempPath(), "spotyportal-tests-" + Guid.NewGuid().ToString("N")));
      Environment.SetEnvironmentVariable("SPOTIFY_STUB", "http://127.0.0.1:5181/");
      SpotifyRedirect.Register();
      server = new SpotifyServer("http://127.0.0.1:5181/", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "library.json"));
      server.Start();
      Directory.CreateDirectory(PluginConfig);
      // File.Copy does not overwrite, which works here because the folder is new for each run.
      File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SpotyPortal.html"), Path.Combine(PluginConfig, "SpotyPortal.html"));
      GUIGraphicsContext.Skin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skin");
    }

    public SpotifyServer Server => server;

    public static string PluginConfig => Path.Combine(Config.GetFolder(Config.Dir.Config), "SpotyPortal");

    public static string Thumbs => Path.Combine(Config.GetFolder(Config.Dir.Thumbs), "SpotyPortal");

    public static string TokensFile => Path.Combine(PluginConfig, "tokens.json");

    /// <summary>
    /// Authorizes through the setup dialog, as a user does.
    /// </summary>
    public void Authorize(string clientId = "spotyportal-example", string clientSecret = "example-secret")
    {
      using (var dialog = new ConfigurationWindow())
      {
        dialog.Show();
        dialog.Controls["clientIdTextBox"].Text = clientId;
        dialog.Controls["clientSecretTextBox"].Text = clientSecret;
        ((Button) dialog.Controls["authorizeButton"]).PerformClick();
      }
    }

    /// <summary>
    /// Opens the file fresh on every call; it throws if no authorization has written it yet.
    /// </summary>
    internal static TokenEntities ReadTokens()
    {
      using (var file = File.OpenRead(TokensFile))
        return (TokenEntities) new DataContractJsonSerializer(typeof(TokenEntities)).ReadObject(file);
    }
  }

  [CollectionDefinition("stand-ins")]
  public class StandInsCollection : ICollectionFixture<StandIns>
  {
  }
}
