// Stands in for MediaPortal (the host program): MediaPortal.Configuration, the folders it gives plug-ins.
using System;
using System.IO;

namespace MediaPortal.Configuration
{
  public static class Config
  {
    public enum Dir
    {
      Config,
      Thumbs
    }

    /// <summary>
    /// %PROGRAMDATA%/Team MediaPortal/MediaPortal, and its Thumbs subfolder.
    /// </summary>
    public static string GetFolder(Dir dir)
    {
      string config = Path.Combine(Environment.GetEnvironmentVariable("PROGRAMDATA") ?? string.Empty,
                                   "Team MediaPortal", "MediaPortal");
      return dir == Dir.Thumbs ? Path.Combine(config, "Thumbs") : config;
    }
  }
}
