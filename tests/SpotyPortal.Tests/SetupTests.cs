using System;
using System.IO;
using System.Windows.Forms;
using MediaPortal.GUI.Library;
using SpotyPortal.Configuration;
using Xunit;

namespace SpotyPortal.Tests
{
  public class SetupTests
  {
    [Fact]
    public void HomeButtonOpensTheRegisteredWindow()
    {
      var plugin = new SpotyPortal();
      GUIGraphicsContext.Skin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skin");
      GUIWindowManager.Add(plugin);

      // Only the button text is checked; the other three out values are discarded.
      Assert.True(plugin.GetHome(out string buttonText, out _, out _, out _));
      Assert.Equal(plugin.PluginName(), buttonText);
      Assert.Same(plugin, GUIWindowManager.GetWindow(plugin.GetWindowId()));
      Assert.True(plugin.HasSetup());
      Assert.True(plugin.Init());
    }

    [Fact]
    public void AuthorizeIsEnabledOnlyWithBothFieldsAndCloseCloses()
    {
      using (var dialog = new ConfigurationWindow())
      {
        dialog.Show();
        var clientId = dialog.Controls["clientIdTextBox"];
        var clientSecret = dialog.Controls["clientSecretTextBox"];
        var authorize = dialog.Controls["authorizeButton"];
        // Authorize is enabled only while both text boxes are non-empty. Each edit is checked in
        // turn, including clearing the id after both fields were filled.
        Assert.False(authorize.Enabled);
        clientId.Text = "id";
        Assert.False(authorize.Enabled);
        clientSecret.Text = "secret";
        Assert.True(authorize.Enabled);
        clientId.Text = string.Empty;
        Assert.False(authorize.Enabled);

        ((Button) dialog.Controls["closeButton"]).PerformClick();
        // Close disposes the dialog rather than just hiding it.
        Assert.True(dialog.IsDisposed);
      }
    }
  }
}
