// The short host example: does MediaPortal's part for the plug-in. It prints what MediaPortal reads
// of the plug-in and loads its skin; "setup" opens the setup dialog as MediaPortal's configuration does;
// "window" opens the plug-in's window and turns typed commands into MediaPortal's actions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using Action = MediaPortal.GUI.Library.Action;

namespace Example
{
  internal static class Program
  {
    [STAThread]
    private static int Main(string[] args)
    {
      // With no argument mode stays empty, so the program only prints the plug-in's details and
      // loads its skin, then returns 0 without calling Register or opening anything.
      string mode = args.Length > 0 ? args[0] : string.Empty;
      var plugin = new SpotyPortal.SpotyPortal();
      plugin.GetHome(out string buttonText, out _, out _, out _);
      Console.WriteLine("Name:        " + plugin.PluginName());
      Console.WriteLine("Description: " + plugin.Description());
      Console.WriteLine("Author:      " + plugin.Author());
      Console.WriteLine("Home button: " + buttonText);
      Console.WriteLine("Window id:   " + plugin.GetWindowId() + (plugin.GetWindowId() == plugin.GetID ? " (= GetID)" : " (GetID is " + plugin.GetID + ")"));
      Console.WriteLine("Has setup:   " + plugin.HasSetup());
      // Set before Init because a false result from Init is reported as a missing skin file in
      // this folder, and the program then exits with code 1.
      GUIGraphicsContext.Skin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skin");
      if (!plugin.Init())
      {
        Console.WriteLine("Init failed: no skin file in " + GUIGraphicsContext.Skin);
        return 1;
      }
      GUIWindowManager.Add(plugin);
      // Register runs only when a mode is given, so the plain listing needs no SPOTIFY_STUB
      // setting; without it, setup and window both stop here with exit code 1.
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
        // The last argument lets the copy overwrite an earlier one, so every run puts the page
        // from the build folder in place.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SpotyPortal.html"),
                  Path.Combine(pluginConfig, "SpotyPortal.html"), true);
        plugin.ShowPlugin();
        // Run takes the first open form, which ShowPlugin must have opened, and returns once that
        // form closes; with no open form the index throws.
        Application.Run(Application.OpenForms[0]);
      }
      else if (mode == "window")
        Window(plugin);
      return 0;
    }

    /// <summary>
    /// The keys are lower case because Window trims and lowers every typed line before looking it
    /// up here.
    /// </summary>
    private static readonly Dictionary<string, Action.ActionType> Actions = new Dictionary<string, Action.ActionType>
    {
      ["up"] = Action.ActionType.ACTION_MOVE_UP, ["down"] = Action.ActionType.ACTION_MOVE_DOWN,
      ["select"] = Action.ActionType.ACTION_SELECT_ITEM, ["play"] = Action.ActionType.ACTION_MUSIC_PLAY,
      ["pause"] = Action.ActionType.ACTION_PAUSE, ["stop"] = Action.ActionType.ACTION_STOP,
      ["next"] = Action.ActionType.ACTION_NEXT_ITEM, ["previous"] = Action.ActionType.ACTION_PREV_ITEM,
      ["back"] = Action.ActionType.ACTION_PREVIOUS_MENU, ["home"] = Action.ActionType.ACTION_SWITCH_HOME,
      ["exit"] = Action.ActionType.ACTION_EXIT, ["poweroff"] = Action.ActionType.ACTION_POWER_OFF
    };

    /// <summary>
    /// Opens the window as its home button does, then sends one action a typed line until the
    /// window is left or the input ends.
    /// </summary>
    private static void Window(SpotyPortal.SpotyPortal plugin)
    {
      Console.WriteLine("Commands: " + string.Join(", ", Actions.Keys) + ", shuffle, repeat, show");
      GUIWindowManager.ActivateWindow(plugin.GetWindowId());
      var list = (GUIListControl) plugin.GetControl(50);
      Print(plugin);
      string line;
      while (GUIWindowManager.ActiveWindow == plugin && (line = Console.ReadLine()) != null)
      {
        // An empty line lowers to an empty string, which matches nothing below and is reported as
        // an unknown command.
        line = line.Trim().ToLowerInvariant();
        if (Actions.ContainsKey(line))
          plugin.OnAction(new Action(Actions[line]));
        else if (line == "shuffle" || line == "repeat")
        {
          // Shuffle and repeat have no action of their own, so the check button (id 2 for shuffle,
          // 30 for repeat) is focused and a select is sent to it; focus then goes back to the list
          // so that up and down move through its items again.
          plugin.GetControl(line == "shuffle" ? 2 : 30).Focus = true;
          plugin.OnAction(new Action(Action.ActionType.ACTION_SELECT_ITEM));
          list.Focus = true;
        }
        else if (line != "show")
          Console.WriteLine("Unknown command: " + line);
        // The state is printed after every line, known or not, so each command's effect can be
        // seen at once.
        Print(plugin);
      }
      // Reached both when the window stops being the active one and when input ends.
      plugin.Dispose();
    }

    private static void Print(GUIWindow window)
    {
      // The ids are fixed: 50 is read as the list, 2 and 30 as the shuffle and repeat check
      // buttons, and 53010 as the now-playing background; if the skin puts another control type
      // under one of these ids, its cast throws.
      var list = (GUIListControl) window.GetControl(50);
      Console.WriteLine("--- list");
      foreach (var item in list.ListItems)
        Console.WriteLine("{0} {1,-40} {2}", item == list.SelectedListItem ? ">" : " ", item.Label, item.Label2);
      Console.WriteLine("--- shuffle {0}, repeat {1}, now playing background {2}; properties:",
                        ((GUICheckButton) window.GetControl(2)).Selected, ((GUICheckButton) window.GetControl(30)).Selected,
                        window.GetControl(53010).IsVisible ? "shown" : "hidden");
      // Every property the property manager holds is listed as key = value.
      foreach (var property in GUIPropertyManager.Properties)
        Console.WriteLine("{0} = {1}", property.Key, property.Value);
    }
  }
}
