/*
 * Calls the Spotify Web API over HttpWebRequest, authenticating with the bearer access token held
 * in TokenEntities. GetData adds the market parameter and deserializes the JSON body into T with
 * DataContractJsonSerializer. PutData serializes T as the body, or sends none for SpotifyEmpty,
 * and reports success as a bool. PostData sends an empty POST. GetImage caches cover art in
 * MediaPortal's thumbs folder, keyed by the last path segment of the image URL. Request failures
 * are written to the console rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using MediaPortal.Configuration;
using SpotyPortal.Data;
using SpotyPortal.Data.SpotifyClasses;

namespace SpotyPortal.WebServices
{
  internal class SpotifyAPI
  {
    protected T GetData<T>(string endPoint, List<string> scopes, TokenEntities tokens)
    {
      #region Check valid token & scope
      string accessToken = tokens.AccessToken;
      #endregion

      string responseData = "";
      // Example: ".../me/playlists" becomes ".../me/playlists?market=SE", while
      // ".../tracks?limit=50" gets "&market=SE".
      endPoint += ((endPoint.Contains("?") == false) ? "?" : "&");
      endPoint += "market=" + tokens.CountryCode;
      HttpWebRequest request = (HttpWebRequest) WebRequest.Create(endPoint);
      request.PreAuthenticate = true;
      request.Headers.Add("Authorization", "Bearer " + accessToken);
      request.Accept = "application/json";
      request.Method = "GET";
      try
      {
        using (HttpWebResponse httpResponse = (HttpWebResponse) request.GetResponse())
        {
          if (httpResponse.StatusCode != HttpStatusCode.OK)
            Console.WriteLine("ERROR: {0}", httpResponse.StatusCode);
          else
          {
            using (Stream responseStream = httpResponse.GetResponseStream())
            {
              var streamReader = new StreamReader(responseStream);
              responseData = streamReader.ReadToEnd();
            }
          }
        }
      }

      catch (Exception ex)
      {
        Console.WriteLine(ex.Message);
      }


      // On any request failure responseData stays empty and the caller gets default(T), which is
      // null for class types. Deserialization runs outside the try, so malformed JSON throws to
      // the caller.
      var output = default(T);
      if (responseData.Length > 0)
      {
        MemoryStream resultStream = new MemoryStream(Encoding.UTF8.GetBytes(responseData));
        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof (T));
        output = (T) ser.ReadObject(resultStream);
      }
      return output;
    }

    protected string GetImage(string imageUrl)
    {
      string result = string.Empty;

      // The cache key is the URL's last path segment. Searching with ".*" finds a cached copy
      // whatever extension it was saved with.
      string fileName = imageUrl.Substring(imageUrl.LastIndexOf('/') + 1);
      string dir = Path.Combine(Config.GetFolder(Config.Dir.Thumbs), "SpotyPortal");

      var dirInfo = new DirectoryInfo(dir);
      var files = dirInfo.GetFiles(fileName + ".*");

      if (files.Length == 0)
      {
        using (var wc = new WebClient())
        {
          byte[] data = wc.DownloadData(imageUrl);
          // Only responses whose Content-Type starts with "image" are saved. JPEG is saved as
          // JPEG, and any other image type is re-encoded as PNG. In every other case the method
          // returns an empty string.
          var contentType = wc.ResponseHeaders["Content-Type"].Split('/');
          if (contentType[0] == "image")
          {
            string ext = string.Empty;
            var format = System.Drawing.Imaging.ImageFormat.Png;
            if (contentType[1] == "jpeg")
            {
              ext = "jpg";
              format = System.Drawing.Imaging.ImageFormat.Jpeg;
            }
            else ext = string.Empty;

            fileName = fileName + '.' + ext;
            result = Path.Combine(dir, fileName);
            using (var ms = new MemoryStream(data))
            using (var img = System.Drawing.Image.FromStream(ms))
              img.Save(result, format);
          }
        }
      }
      else
        result = files[0].FullName;
 
      return result;
    }

    internal bool PutData<T>(string userEndPoint, List<string> scopes, T data, TokenEntities tokens)
    {
      #region Check valid token & scope
      string accessToken = tokens.AccessToken;
      #endregion

      var request = (HttpWebRequest)WebRequest.Create(userEndPoint);
      request.PreAuthenticate = true;
      request.Method = "PUT";
      request.Accept = "application/json";
      request.ContentType = "application/json";
      request.Headers.Add("Authorization", "Bearer " + accessToken);

      // SpotifyEmpty marks a request with no body, so ContentLength is 0 and no JSON is written.
      if (data is SpotifyEmpty)
      {
        request.ContentLength = 0;
      }
      else
      {
        //Prepare content
        var memoryStream = new MemoryStream();
        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
        ser.WriteObject(memoryStream, data);
        byte[] jsonData = memoryStream.ToArray();

        memoryStream.Close();

        request.ContentLength = jsonData.Length;
        using (Stream requestStream = request.GetRequestStream())
          requestStream.Write(jsonData, 0, jsonData.Length);
      }
      try
      {
        // Responses are closed unread; errors, including non-success status codes, are written to
        // the console and give false.
        request.GetResponse().Close();
        return true;
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.Message);
        return false;
      }
    }

    internal void PostData(string userEndPoint, List<string> scopes, TokenEntities tokens)
    {
      #region Check valid token & scope
      string accessToken = tokens.AccessToken;
      #endregion

      // Same headers as PutData, but always with an empty body. The caller gets no result, and
      // failures are only logged.
      var request = (HttpWebRequest)WebRequest.Create(userEndPoint);
      request.PreAuthenticate = true;
      request.Method = "POST";
      request.Accept = "application/json";
      request.ContentType = "application/json";
      request.Headers.Add("Authorization", "Bearer " + accessToken);
      request.ContentLength = 0;

      try
      {
        request.GetResponse().Close();
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.Message);
      }
    }
  }
}
