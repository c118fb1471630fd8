// Stands in for MediaPortal (the host program): what a window plug-in implements and uses beside its controls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MediaPortal.GUI.Library
{
  public interface ISetupForm
  {
    string Author();
    bool CanEnable();
    bool DefaultEnabled();
    string Description();
    bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus,
                 out string strPictureImage);
    int GetWindowId();
    bool HasSetup();
    string PluginName();
    void ShowPlugin();
  }

  [AttributeUsage(AttributeTargets.Field)]
  public class SkinControlAttribute : Attribute
  {
    public SkinControlAttribute(int id)
    {
      ID = id;
    }

    public int ID { get; }
  }

  public class Action
  {
    public enum ActionType
    {
      ACTION_MOVE_UP,
      ACTION_MOVE_DOWN,
      ACTION_SELECT_ITEM,
      ACTION_PREVIOUS_MENU,
      ACTION_MUSIC_PLAY,
      ACTION_PAUSE,
      ACTION_STOP,
      ACTION_NEXT_ITEM,
      ACTION_PREV_ITEM,
      ACTION_SWITCH_HOME,
      ACTION_EXIT,
      ACTION_POWER_OFF
    }

    public Action(ActionType type)
    {
      wID = type;
    }

    public ActionType wID { get; set; }
  }

  public static class GUIGraphicsContext
  {
    /// <summary>
    /// The folder of the current skin's files.
    /// </summary>
    public static string Skin { get; set; }
  }

  /// <summary>
  /// Skin properties ("#name" = value) that the skin's labels show.
  /// </summary>
  public static class GUIPropertyManager
  {
    private static readonly Dictionary<string, string> properties = new Dictionary<string, string>();

    public static void SetProperty(string tag, string value)
    {
      lock (properties)
        properties[tag] = value;
    }

    public static string GetProperty(string tag)
    {
      lock (properties)
        return properties.TryGetValue(tag, out string value) ? value : null;
    }

    public static List<KeyValuePair<string, string>> Properties
    {
      get
      {
        lock (properties)
          return properties.OrderBy(p => p.Key, StringComparer.Ordinal).ToList();
      }
    }
  }

  /// <summary>
  /// Opens the registered windows by id and knows which one is shown.
  /// </summary>
  public static class GUIWindowManager
  {
    private static readonly Dictionary<int, GUIWindow> windows = new Dictionary<int, GUIWindow>();

    public static GUIWindow ActiveWindow { get; internal set; }

    public static void Add(GUIWindow window)
    {
      windows[window.GetID] = window;
    }

    public static GUIWindow GetWindow(int windowId)
    {
      return windows.TryGetValue(windowId, out GUIWindow window) ? window : null;
    }

    /// <summary>
    /// In this stub, activating a window only looks it up and calls its PageLoad, so an id that was
    /// never added throws on the null window; the window shown before gets no notice that it is
    /// leaving, unlike MediaPortal, which deinitialises it first.
    /// </summary>
    public static void ActivateWindow(int windowId)
    {
      ActiveWindow = GetWindow(windowId);
      ActiveWindow.PageLoad();
    }
  }
}
