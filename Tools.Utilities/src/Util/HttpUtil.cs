/*
 * Sends HTTP requests for text, with WebClient for GET-style downloads and HttpWebRequest for XML
 * POSTs. The uri argument is a tab-separated string: URL, then optionally user, password and
 * domain. Results are reported through an int exitCode: 1 for success, an HTTP status when one is
 * known, and -99 otherwise. On failure it returns null instead of throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Tools.Utilities.Util
{
  public static class HttpUtil
  {
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(HttpUtil));

    /// <summary>
    /// Downloads the URL as a string. If a WebException carries a response, exitCode becomes that
    /// HTTP status; other failures leave it at -99.
    /// </summary>
    public static string GetHttpString(string uri, out int exitCode)
    {
      exitCode = -99;

      var parts = uri.Split('\t');

      try
      {
        using (var wc = new WebClient())
        {
          if (parts.Length < 3 || string.IsNullOrWhiteSpace(parts[1]))
            wc.UseDefaultCredentials = true;
          else
            wc.Credentials = parts.Length > 3 ? new NetworkCredential(parts[1], parts[2], parts[3]) : new NetworkCredential(parts[1], parts[2]);

          string str = wc.DownloadString(parts[0]);

          exitCode = 1;

          return str;
        }
      }
      catch (Exception ex)
      {
        log.Error(string.Format("HTTP error (uri: {0})", parts[0]), ex);

        if (ex is WebException)
        {
          var webResponse = ((WebException)ex).Response;

          if (webResponse != null)
          {
            var httpWebResponse = (HttpWebResponse)webResponse;

            var code = httpWebResponse.StatusCode;
            var description = httpWebResponse.StatusDescription;

            log.DebugFormat("code: {0}, description: {1}", code, description);

            exitCode = (int)code;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Builds a POST request that sends and accepts XML, with the same tab-separated credential
    /// rules as GetHttpString. Compressed responses are decoded automatically.
    /// </summary>
    static HttpWebRequest GetXHttpRequest(string uri)
    {
      var parts = uri.Split('\t');

      var request = (HttpWebRequest)WebRequest.Create(parts[0]);

      if (parts.Length < 3 || string.IsNullOrWhiteSpace(parts[1]))
        request.UseDefaultCredentials = true;
      else
        request.Credentials = parts.Length > 3 ? new NetworkCredential(parts[1], parts[2], parts[3]) : new NetworkCredential(parts[1], parts[2]);

      request.Accept = "application/xml,text/plain";
      request.ContentType = "application/xml";
      request.Headers.Add("Accept-Language", "en-US");
      request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
      request.Headers.Add("Cache-Control", "no-cache");
      request.Headers.Add("DNT", "1");
      request.UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.1; WOW64; Trident/6.0)";
      request.Method = "POST";

      return request;
    }

    static void WriteBytes(Stream str, byte[] bytes)
    {
      str.Write(bytes, 0, bytes.Length);
    }

    static void WriteText(Stream str, string text)
    {
      WriteBytes(str, Encoding.UTF8.GetBytes(text));
    }

    /// <summary>
    /// HttpWebRequest.GetResponse throws WebException for error statuses, so the status captured
    /// here comes from a completed response.
    /// </summary>
    static string GetRequestString(HttpWebRequest request, out HttpStatusCode code, out string description)
    {
      using (var response = request.GetResponse())
      {
        code = ((HttpWebResponse)response).StatusCode;
        description = ((HttpWebResponse)response).StatusDescription;

        log.DebugFormat("code: {0}, description: {1}", code, description);

        using (var sr = new StreamReader(response.GetResponseStream()))
          return sr.ReadToEnd();
      }
    }

    /// <summary>
    /// Posts the text as a UTF-8 body and returns the response text. exitCode is 1 for 200 OK, the
    /// status code for other non-throwing statuses, and stays -99 on any exception.
    /// </summary>
    public static string GetRequestString(string uri, string text, out int exitCode)
    {
      exitCode = -99;

      // Built outside the try, so an invalid URL throws to the caller instead of returning null.
      var request = GetXHttpRequest(uri);

      try
      {
        using (var stream = request.GetRequestStream())
        {
          WriteText(stream, text);

          stream.Close();
        }

        HttpStatusCode code;
        string description;

        string str = GetRequestString(request, out code, out description);

        exitCode = code != HttpStatusCode.OK ? (int)code : 1;

        return str;
      }
      catch (Exception ex)
      {
        log.Error(string.Format("HTTP error (request.RequestUri: {0})", request.RequestUri), ex);
      }

      return null;
    }
  }
}
