// The short host example: does MediaPortal's part for the plug-in. It prints what MediaPortal reads
// of the plug-in and loads its skin; "setup" opens the setup dialog as MediaPortal's configuration does.
using System;
using System.IO;
using System.Windows.Forms;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;

namespace Example
{
  internal static class Program
  {
    [STAThread]
    private static int Main(string[] args)
    {
      string mode = args.Length > 0 ? args[0] : string.Empty;
      var plugin = new SpotyPortal.SpotyPortal();
      plugin.GetHome(out string buttonText, out _, out _, out _);
      Console.WriteLine("Name:        " + plugin.PluginName());
      Console.WriteLine("Description: " + plugin.Description());
      Console.WriteLine("Author:      " + plugin.Author());
      Console.WriteLine("Home button: " + buttonText);
      Console.WriteLine("Window id:   " + plugin.GetWindowId() + (plugin.GetWindowId() == plugin.GetID ? " (= GetID)" : " (GetID is " + plugin.GetID + ")"));
      Console.WriteLine("Has setup:   " + plugin.HasSetup());
      GUIGraphicsContext.Skin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skin");
      if (!plugin.Init())
      {
        Console.WriteLine("Init failed: no skin file in " + GUIGraphicsContext.Skin);
        return 1;
      }
      GUIWindowManager.Add(plugin);
      if (mode != string.Empty && !SpotifyStub.SpotifyRedirect.Register())
      {
        Console.WriteLine("Set SPOTIFY_STUB to the Spotify stand-in's address (see README.md)");
        return 1;
      }
      if (mode == "setup")
      {
        // Put in place as the plug-in's installation does: the page that ends the authorization.
        string pluginConfig = Path.Combine(Config.GetFolder(Config.Dir.Config), "SpotyPortal");
        Directory.CreateDirectory(pluginConfig);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SpotyPortal.html"),
                  Path.Combine(pluginConfig, "SpotyPortal.html"), true);
        plugin.ShowPlugin();
        Application.Run(Application.OpenForms[0]);
      }
      return 0;
    }
  }
}
