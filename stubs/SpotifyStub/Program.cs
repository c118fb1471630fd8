// Starts the Spotify stand-in (see SpotifyServer.cs) on the address of the setting SPOTIFY_STUB.
using System;
using System.IO;
using System.Threading;

namespace SpotifyStub
{
  internal static class Program
  {
    private static void Main(string[] args)
    {
      string prefix = Environment.GetEnvironmentVariable("SPOTIFY_STUB") ?? "http://127.0.0.1:5180/";
      string dataFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "library.json");
      var server = new SpotifyServer(prefix, dataFile) { Log = Console.Out };
      if (int.TryParse(Environment.GetEnvironmentVariable("SPOTIFY_STUB_EXPIRES_IN"), out int expiresIn))
        server.ExpiresIn = expiresIn;
      server.Start();
      Console.WriteLine("Spotify stand-in on {0} (tokens last {1} s), data {2}", prefix, server.ExpiresIn, dataFile);
      Thread.Sleep(Timeout.Infinite);
    }
  }
}
