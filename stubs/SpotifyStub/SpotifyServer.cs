// Stands in for the Spotify Web API (a server that commands other devices' playback) and Spotify
// accounts (sign-in and tokens): answers the requests that the plug-in makes, computed from a data
// file (one user, the client, playlists) and from a player state that the requests change.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SpotifyStub
{
  public class SpotifyServer
  {
    private readonly HttpListener listener = new HttpListener();
    private readonly JObject library;
    private readonly string prefix;
    private readonly List<string> devices = new List<string>();
    private readonly Dictionary<string, string> codes = new Dictionary<string, string>();
    private readonly Dictionary<string, DateTime> accessTokens = new Dictionary<string, DateTime>();
    private readonly Dictionary<string, string> refreshTokens = new Dictionary<string, string>();
    private readonly Random random = new Random();
    private byte[] placeholder;

    // The player: the playlist played, its track indexes in play order and the place in that order.
    private JToken context;
    private List<int> order = new List<int>();
    private int place;
    private int progressBase;
    private DateTime since;

    public SpotifyServer(string prefix, string dataFile)
    {
      this.prefix = prefix;
      library = JObject.Parse(File.ReadAllText(dataFile));
      devices.Add(Environment.MachineName);
      devices.AddRange(library["devices"].Values<string>());
      listener.Prefixes.Add(prefix);
    }

    public int ExpiresIn { get; set; } = 3600;
    public TextWriter Log { get; set; }
    public string ActiveDevice { get; private set; }
    public bool IsPlaying { get; private set; }
    public bool Shuffle { get; private set; }
    public string Repeat { get; private set; } = "off";

    /// <summary>
    /// The playing track of the data file, or null.
    /// </summary>
    public JToken CurrentTrack
    {
      get
      {
        lock (listener)
          return Current;
      }
    }

    public void Start()
    {
      listener.Start();
      new Thread(() =>
      {
        while (listener.IsListening)
        {
          HttpListenerContext context;
          try
          {
            context = listener.GetContext();
          }
          catch (Exception)
          {
            return;
          }
          lock (listener)
            Answer(context);
        }
      }) { IsBackground = true }.Start();
    }

    public void Stop()
    {
      listener.Close();
    }

    private JToken Current => context == null ? null : context["tracks"][order[place]];

    private int Progress => progressBase + (IsPlaying ? (int) (DateTime.UtcNow - since).TotalMilliseconds : 0);

    private void Answer(HttpListenerContext http)
    {
      var request = http.Request;
      string path = request.Url.AbsolutePath.TrimEnd('/');
      string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
      int status = 204;
      JToken answer = null;
      try
      {
        // Every /image/ path gets the same blank white 300 by 300 JPEG, whatever cover or size the
        // address names, where Spotify serves each real image.
        if (path.StartsWith("/image/"))
        {
          Send(http, 200, "image/jpeg", Placeholder());
          return;
        }
        if (path == "/authorize")
          status = Authorize(http);
        else if (path == "/api/token")
          answer = Token(request, body, ref status);
        else if (!accessTokens.TryGetValue(request.Headers["Authorization"]?.Replace("Bearer ", "") ?? "", out DateTime expires) ||
                 expires < DateTime.UtcNow)
          answer = Error(status = 401, "The access token expired or is not valid");
        else
        {
          Settle();
          answer = Api(request.HttpMethod + " " + path.Substring(path.StartsWith("/v1") ? 3 : 0), request, body, ref status);
        }
      }
      catch (Exception e)
      {
        answer = Error(status = 400, e.Message);
      }
      Log?.WriteLine("{0:HH:mm:ss.f} {1} {2} -> {3}", DateTime.Now, request.HttpMethod, request.Url.PathAndQuery, status);
      if (status == 302)
        http.Response.Close();
      else
        Send(http, status, "application/json", answer == null ? new byte[0] : Encoding.UTF8.GetBytes(answer.ToString()));
    }

    private static void Send(HttpListenerContext http, int status, string contentType, byte[] data)
    {
      http.Response.StatusCode = status;
      http.Response.ContentType = contentType;
      http.Response.ContentLength64 = data.Length;
      http.Response.OutputStream.Write(data, 0, data.Length);
      http.Response.Close();
    }

    private static JObject Error(int status, string message)
    {
      return new JObject { ["error"] = new JObject { ["status"] = status, ["message"] = message } };
    }

    private static string NewKey()
    {
      return Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Spotify shows a sign-in and consent page and accepts only registered redirect addresses;
    /// this stub redirects at once with a new code and takes any redirect_uri.
    /// </summary>
    private int Authorize(HttpListenerContext http)
    {
      var query = http.Request.QueryString;
      if (query["client_id"] != (string) library["client_id"] || query["response_type"] != "code" || query["redirect_uri"] == null)
        throw new ArgumentException("INVALID_CLIENT: Invalid client or redirect URI");
      string code = NewKey();
      codes[code] = query["scope"] ?? string.Empty;
      http.Response.Redirect(query["redirect_uri"] + "?code=" + code + "&state=" + Uri.EscapeDataString(query["state"] ?? ""));
      return 302;
    }

    private JToken Token(HttpListenerRequest request, string body, ref int status)
    {
      string client = (string) library["client_id"] + ":" + (string) library["client_secret"];
      if (request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(client)))
        return new JObject { ["error"] = "invalid_client", ["status"] = status = 401 };
      var form = body.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                     .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p.Length > 1 ? p[1] : ""));
      form.TryGetValue("grant_type", out string grant);
      string scope = null, refreshToken = null;
      if (grant == "authorization_code" && form.TryGetValue("code", out string code) && codes.TryGetValue(code, out scope))
      {
        codes.Remove(code);
        refreshToken = NewKey();
        refreshTokens[refreshToken] = scope;
      }
      else if (grant != "refresh_token" || !form.TryGetValue("refresh_token", out string given) ||
               !refreshTokens.TryGetValue(given, out scope))
        return new JObject { ["error"] = "invalid_grant", ["status"] = status = 400 };
      string accessToken = NewKey();
      accessTokens[accessToken] = DateTime.UtcNow.AddSeconds(ExpiresIn);
      status = 200;
      // A refreshed token comes without a new refresh token, which stays valid.
      var answer = new JObject
      {
        ["access_token"] = accessToken, ["token_type"] = "Bearer", ["scope"] = scope, ["expires_in"] = ExpiresIn
      };
      if (refreshToken != null)
        answer["refresh_token"] = refreshToken;
      return answer;
    }

    private JToken Api(string route, HttpListenerRequest request, string body, ref int status)
    {
      var query = request.QueryString;
      string baseUrl = prefix.TrimEnd('/');
      if (query["device_id"] != null && query["device_id"] != "" && DeviceName(query["device_id"]) == null)
        return Error(status = 404, "Device not found");
      switch (route)
      {
        case "GET /me":
          status = 200;
          return library["user"];
        // Only limit is read: offset is ignored and next is always null, so no more than limit
        // playlists ever come back, while Spotify pages through the rest.
        case "GET /me/playlists":
          status = 200;
          int limit = int.Parse(query["limit"] ?? "20");
          return new JObject
          {
            ["items"] = new JArray(library["playlists"].Take(limit).Select(PlaylistJson)),
            ["total"] = library["playlists"].Count(), ["limit"] = limit, ["next"] = null
          };
        case "GET /me/player":
          if (ActiveDevice == null)
            return null;
          status = 200;
          return new JObject
          {
            ["device"] = DeviceJson(ActiveDevice), ["is_playing"] = IsPlaying, ["shuffle_state"] = Shuffle,
            ["repeat_state"] = Repeat, ["progress_ms"] = Progress, ["item"] = TrackJson(Current)
          };
        case "GET /me/player/currently-playing":
          if (ActiveDevice == null || Current == null)
            return null;
          status = 200;
          return new JObject { ["is_playing"] = IsPlaying, ["progress_ms"] = Progress, ["item"] = TrackJson(Current) };
        case "GET /me/player/queue":
          status = 200;
          var next = Enumerable.Range(1, Math.Max(0, order.Count - 1))
                               .Where(n => Repeat != "off" || place + n < order.Count)
                               .Select(n => context["tracks"][order[(place + n) % order.Count]]);
          return new JObject { ["currently_playing"] = TrackJson(Current), ["queue"] = new JArray(next.Select(TrackJson).Where(t => t != null)) };
        case "GET /me/player/devices":
          status = 200;
          return new JObject { ["devices"] = new JArray(devices.Select(DeviceJson)) };
        // The body's play field is ignored, so a transfer with play set to true does not start
        // playback as it does on Spotify.
        case "PUT /me/player":
          string device = (string) JObject.Parse(body)["device_ids"][0];
          if (DeviceName(device) == null)
            return Error(status = 404, "Device not found");
          ActiveDevice = DeviceName(device);
          break;
        // Only a playlist context_uri with offset.position is understood; offset.uri is ignored
        // and playback starts at the first track, and a body with uris but no context_uri ends in
        // a 400, while Spotify plays those tracks.
        case "PUT /me/player/play":
          if (!string.IsNullOrEmpty(query["device_id"]))
            ActiveDevice = DeviceName(query["device_id"]);
          if (ActiveDevice == null)
            return Error(status = 404, "Player command failed: No active device found");
          if (body.Length > 0)
            return Play(JObject.Parse(body), ref status);
          if (context == null)
            return Error(status = 404, "Player command failed: Nothing to resume");
          Resume(true);
          break;
        case "PUT /me/player/pause":
          if (ActiveDevice == null)
            return Error(status = 404, "Player command failed: No active device found");
          Resume(false);
          break;
        case "POST /me/player/next":
        case "POST /me/player/previous":
          if (context == null)
            return Error(status = 404, "Player command failed: No active device found");
          Skip(route.EndsWith("next") ? 1 : -1);
          break;
        case "PUT /me/player/shuffle":
          Shuffle = bool.Parse(query["state"]);
          if (context != null)
            Order(order[place]);
          break;
        case "PUT /me/player/repeat":
          if (!new[] { "off", "context", "track" }.Contains(query["state"]))
            throw new ArgumentException("Invalid repeat state");
          Repeat = query["state"];
          break;
        default:
          if (route.StartsWith("GET /playlists/") && route.EndsWith("/tracks"))
            return PlaylistItems(route.Split('/')[2], query, baseUrl, ref status);
          return Error(status = 404, "Service not found");
      }
      Log?.WriteLine("  player: {0} '{1}' on {2}, shuffle {3}, repeat {4}", IsPlaying ? "playing" : "paused",
                     Current?["name"], ActiveDevice, Shuffle, Repeat);
      return null;
    }

    /// <summary>
    /// Spotify's market and fields parameters are ignored here, and the default page size comes
    /// from the data file's page_size.
    /// </summary>
    private JToken PlaylistItems(string id, System.Collections.Specialized.NameValueCollection query, string baseUrl, ref int status)
    {
      var playlist = Playlist(id);
      if (playlist == null)
        return Error(status = 404, "Not found.");
      int offset = int.Parse(query["offset"] ?? "0");
      int limit = int.Parse(query["limit"] ?? (string) library["page_size"]);
      var tracks = playlist["tracks"];
      status = 200;
      return new JObject
      {
        ["items"] = new JArray(tracks.Skip(offset).Take(limit).Select(t => new JObject
        {
          ["is_local"] = (bool?) t["local"] ?? false, ["track"] = (bool?) t["removed"] == true ? null : TrackJson(t)
        })),
        ["offset"] = offset, ["limit"] = limit, ["total"] = tracks.Count(),
        ["next"] = offset + limit < tracks.Count()
          ? $"{baseUrl}/v1/playlists/{id}/tracks?offset={offset + limit}&limit={limit}"
          : null
      };
    }

    private JToken Play(JObject body, ref int status)
    {
      string uri = (string) body["context_uri"] ?? "";
      var playlist = Playlist(uri.Substring(uri.LastIndexOf(":playlist:", StringComparison.Ordinal) + 10));
      int position = (int?) body["offset"]?["position"] ?? 0;
      if (playlist == null || position < 0 || position >= playlist["tracks"].Count())
        return Error(status = 400, "Invalid context or offset");
      context = playlist;
      Order(position);
      progressBase = (int?) body["position_ms"] ?? 0;
      since = DateTime.UtcNow;
      IsPlaying = true;
      Log?.WriteLine("  player: playing '{0}' of '{1}' on {2}", Current["name"], context["name"], ActiveDevice);
      return null;
    }

    /// <summary>
    /// The play order starts at the given track: the playlist's order, or with shuffle the other
    /// tracks in a random order.
    /// </summary>
    private void Order(int first)
    {
      int count = context["tracks"].Count();
      order = Enumerable.Range(0, count).ToList();
      if (Shuffle)
        order = new[] { first }.Concat(order.Where(i => i != first).OrderBy(i => random.Next())).ToList();
      place = order.IndexOf(first);
    }

    private void Resume(bool playing)
    {
      progressBase = Progress;
      since = DateTime.UtcNow;
      IsPlaying = playing;
    }

    private void Skip(int step)
    {
      place += step;
      // Past either end repeat starts over; without it, playback stops after the last track.
      if (Repeat != "off")
        place = (place + order.Count) % order.Count;
      else if (place < 0)
        place = 0;
      else if (place >= order.Count)
      {
        place = order.Count - 1;
        IsPlaying = false;
      }
      progressBase = 0;
      since = DateTime.UtcNow;
    }

    /// <summary>
    /// Moves on to the tracks that the time since play has reached.
    /// </summary>
    private void Settle()
    {
      for (int n = 0; IsPlaying && n <= order.Count; n++)
      {
        int left = Progress - ((int?) Current["duration_ms"] ?? 0);
        if (left < 0)
          return;
        if (Repeat == "track")
          place -= 1;
        Skip(1);
        if (IsPlaying)
          progressBase = left;
      }
    }

    private JToken Playlist(string id)
    {
      return library["playlists"].FirstOrDefault(p => (string) p["id"] == id);
    }

    private JToken PlaylistJson(JToken playlist)
    {
      return new JObject
      {
        ["id"] = playlist["id"], ["name"] = playlist["name"], ["owner"] = new JObject { ["display_name"] = playlist["owner"] },
        ["images"] = new JArray(new JObject { ["url"] = $"{prefix}image/cover-{playlist["id"]}", ["width"] = null, ["height"] = null })
      };
    }

    private JToken TrackJson(JToken track)
    {
      if (track == null || (bool?) track["removed"] == true)
        return null;
      string album = ((string) track["album"]).ToLowerInvariant().Replace(' ', '-');
      return new JObject
      {
        ["id"] = track["id"], ["name"] = track["name"], ["duration_ms"] = track["duration_ms"],
        ["is_playable"] = (bool?) track["playable"] ?? true,
        ["artists"] = new JArray(track["artists"].Select(a => new JObject { ["name"] = a })),
        ["album"] = new JObject
        {
          ["name"] = track["album"], ["release_date"] = track["release_date"],
          // A track marked "cover": false has an album without images.
          ["images"] = new JArray(((bool?) track["cover"] ?? true ? new[] { 640, 300, 64 } : new int[0]).Select(w => new JObject
          {
            ["url"] = $"{prefix}image/album-{album}-{w}", ["width"] = w, ["height"] = w
          }))
        }
      };
    }

    private string DeviceName(string id)
    {
      int index = id != null && id.StartsWith("device") && int.TryParse(id.Substring(6), out int n) ? n : -1;
      return index >= 0 && index < devices.Count ? devices[index] : null;
    }

    /// <summary>
    /// Every device is reported as an unrestricted, non-private Computer at 80 percent volume,
    /// fixed values where Spotify reports each device's own.
    /// </summary>
    private JToken DeviceJson(string name)
    {
      return new JObject
      {
        ["id"] = "device" + devices.IndexOf(name), ["is_active"] = name == ActiveDevice,
        ["is_private_session"] = false, ["is_restricted"] = false, ["name"] = name, ["type"] = "Computer",
        ["volume_percent"] = 80
      };
    }

    private byte[] Placeholder()
    {
      if (placeholder == null)
        using (var bitmap = new Bitmap(300, 300))
        using (var stream = new MemoryStream())
        {
          using (var graphics = Graphics.FromImage(bitmap))
            graphics.Clear(Color.White);
          bitmap.Save(stream, ImageFormat.Jpeg);
          placeholder = stream.ToArray();
        }
      return placeholder;
    }
  }
}
