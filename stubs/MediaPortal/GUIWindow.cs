// Stands in for MediaPortal (the host program): a window built from a skin file, and its controls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace MediaPortal.GUI.Library
{
  public class GUIWindow : IDisposable
  {
    private readonly Dictionary<int, GUIControl> controls = new Dictionary<int, GUIControl>();

    public virtual int GetID { get; }

    internal GUIControl FocusedControl { get; set; }

    public virtual bool Init()
    {
      return false;
    }

    /// <summary>
    /// Creates the skin file's controls and sets the fields marked with their ids.
    /// </summary>
    public bool Load(string skinFile)
    {
      if (!File.Exists(skinFile))
        return false;
      XDocument skin;
      using (var stream = File.OpenRead(skinFile))
        skin = XDocument.Load(stream);
      foreach (var element in skin.Descendants("control"))
      {
        GUIControl control;
        switch ((string) element.Element("type"))
        {
          case "listcontrol": control = new GUIListControl(); break;
          case "checkbutton": control = new GUICheckButton(); break;
          case "fadelabel": control = new GUIFadeLabel(); break;
          case "image": control = new GUIImage(); break;
          default: control = new GUIControl(); break;
        }
        control.GetID = (int) element.Element("id");
        control.Window = this;
        control.IsVisible = (string) element.Element("visible") != "no";
        controls[control.GetID] = control;
      }
      for (var type = GetType(); type != null; type = type.BaseType)
        foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                             BindingFlags.DeclaredOnly))
        {
          var attribute = field.GetCustomAttribute<SkinControlAttribute>();
          if (attribute != null && controls.TryGetValue(attribute.ID, out GUIControl control))
            field.SetValue(this, control);
        }
      return true;
    }

    public GUIControl GetControl(int id)
    {
      return controls.TryGetValue(id, out GUIControl control) ? control : null;
    }

    internal void PageLoad()
    {
      OnPageLoad();
    }

    protected virtual void OnPageLoad()
    {
    }

    /// <summary>
    /// Select goes to the focused control and then to OnClicked; moves go to the focused control;
    /// the leaving actions close the window.
    /// </summary>
    public virtual void OnAction(Action action)
    {
      switch (action.wID)
      {
        case Action.ActionType.ACTION_SELECT_ITEM:
          if (FocusedControl != null)
          {
            FocusedControl.OnAction(action);
            OnClicked(FocusedControl.GetID, FocusedControl, action.wID);
          }
          break;
        case Action.ActionType.ACTION_MOVE_UP:
        case Action.ActionType.ACTION_MOVE_DOWN:
          FocusedControl?.OnAction(action);
          break;
        case Action.ActionType.ACTION_PREVIOUS_MENU:
        case Action.ActionType.ACTION_EXIT:
        case Action.ActionType.ACTION_SWITCH_HOME:
        case Action.ActionType.ACTION_POWER_OFF:
          if (GUIWindowManager.ActiveWindow == this)
            GUIWindowManager.ActiveWindow = null;
          break;
      }
    }

    protected virtual void OnClicked(int controlId, GUIControl control, Action.ActionType actionType)
    {
    }

    public virtual void Dispose()
    {
    }
  }

  public class GUIControl
  {
    public int GetID { get; internal set; }

    public bool IsVisible { get; set; }

    internal GUIWindow Window { get; set; }

    public bool Focus
    {
      get { return Window != null && Window.FocusedControl == this; }
      set
      {
        if (!value)
          return;
        Window.FocusedControl = this;
        OnFocus();
      }
    }

    protected virtual void OnFocus()
    {
    }

    public virtual void OnAction(Action action)
    {
    }
  }

  public class GUIFadeLabel : GUIControl
  {
  }

  public class GUIImage : GUIControl
  {
  }

  public class GUICheckButton : GUIControl
  {
    public bool Selected { get; set; }

    public override void OnAction(Action action)
    {
      if (action.wID == Action.ActionType.ACTION_SELECT_ITEM)
        Selected = !Selected;
    }
  }

  public class GUIListControl : GUIControl
  {
    private readonly List<GUIListItem> items = new List<GUIListItem>();
    private int selected = -1;

    public IList<GUIListItem> ListItems => items.AsReadOnly();

    public GUIListItem SelectedListItem => selected >= 0 ? items[selected] : null;

    /// <summary>
    /// Clamped to the items present; setting it raises nothing.
    /// </summary>
    public int SelectedListItemIndex
    {
      get { return selected; }
      set { selected = Math.Max(Math.Min(value, items.Count - 1), items.Count == 0 ? -1 : 0); }
    }

    public void Clear()
    {
      items.Clear();
      selected = -1;
    }

    public void Add(GUIListItem item)
    {
      items.Add(item);
      if (selected < 0)
        selected = 0;
    }

    protected override void OnFocus()
    {
      SelectedListItem?.ItemSelected(this);
    }

    public override void OnAction(Action action)
    {
      int moved = SelectedListItemIndex + (action.wID == Action.ActionType.ACTION_MOVE_DOWN ? 1 : 0) -
                  (action.wID == Action.ActionType.ACTION_MOVE_UP ? 1 : 0);
      if (moved != selected && moved >= 0 && moved < items.Count)
      {
        selected = moved;
        OnFocus();
      }
    }
  }

  public class GUIListItem
  {
    public delegate void ItemSelectedHandler(GUIListItem item, GUIControl parent);

    public event ItemSelectedHandler OnItemSelected;

    public GUIListItem(string label)
    {
      Label = label;
    }

    public string Label { get; set; }
    public string Label2 { get; set; }
    public string ThumbnailImage { get; set; }
    public string IconImage { get; set; }
    public string IconImageBig { get; set; }
    public object MusicTag { get; set; }

    internal void ItemSelected(GUIControl parent)
    {
      OnItemSelected?.Invoke(this, parent);
    }
  }
}
