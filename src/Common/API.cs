/*
 * Sends form-encoded POST requests to a web service and returns the reply as text or as a
 * deserialized object. HTTP_POST builds the URL from a base endpoint plus controller and action
 * names, writes the body, reads the whole response and disposes its streams. JSON_POST adds
 * Newtonsoft deserialization on top of it. The public string fields hold the controller and action
 * names that callers pass in.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using System.IO;

namespace ConsolidatorPlugin.Common
{
  
  internal static class API
  {
    public static string ACCOUNT_CONTROLLER = "Account";
    public static string HOME_CONTROLLER = "Home";
    public static string RESERVATION_CONTROLLER = "Reservation";
    public static string CREDIT_CONTROLLER = "Credit";

    public static string REQUEST_LOGIN_ACTION = "SPRequestLogin";
    public static string REQUEST_USERNAME_ACTION = "RequestUsernamePlugin";
    public static string GET_MIN_VERSION_ACTION = "SPGetMinVersion";
    public static string GET_LATEST_VERSION_ACTION = "SPGetLatestVersion";
    public static string CHECK_VERSION_ACTION = "SPCheckVersion";
    public static string REQUEST_RESOURCES_ACTION = "RequestResources";
    public static string ISSUE_TICKET_ACTION = "IssueTicketPlugin";
    public static string REQUEST_NUMBER_TRANSACTIONS_ACTION = "RequestNumberTransactions";
    public static string REQUEST_TRANSACTIONS_ACTION = "RequestTransactions";
    public static string REQUEST_BALANCE_ACTION = "RequestBalance";



    /// <summary>
    /// Read once, when the class is first used; if CONSOLIDATOR_ENDPOINT is unset, the built-in
    /// address is used. The value must end with a slash, because the URL is joined by plain
    /// concatenation.
    /// </summary>
    private static string EndPoint = Environment.GetEnvironmentVariable("CONSOLIDATOR_ENDPOINT") ?? "https://consolidatorapp.example/";

    public static string HTTP_POST(string controller, string method, string postData, int timeout = 60000)
    {
      string output = string.Empty;
      // For controller Account and action SPRequestLogin, the URL is the endpoint followed by
      // Account/SPRequestLogin.
      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(EndPoint + controller + "/" + method);
      request.Method = "POST";
      request.ContentType = "application/x-www-form-urlencoded";
      request.Timeout = timeout;
      // ContentLength is the UTF-8 byte count rather than the string length, so a body with
      // non-ASCII text still matches its declared length.
      byte[] postBytes = Encoding.UTF8.GetBytes(postData);
      request.ContentLength = postBytes.Length;
      Stream stream = null;
      StreamReader reader = null;
      try
      {
        using (Stream requestStream = request.GetRequestStream())
        {
          requestStream.Write(postBytes, 0, postBytes.Length);
        }
        // Network failures and non-success HTTP statuses arrive here as exceptions; the catch
        // disposes the streams and rethrows them.
        stream = request.GetResponse().GetResponseStream();
        reader = new StreamReader(stream);
        output = reader.ReadToEnd();
      }
      catch (Exception)
      {
        if (stream != null)
        {
          stream.Dispose();
        }
        if (reader != null)
        {
          reader.Dispose();
        }
        // Streams are disposed before any exception is rethrown.
        throw;
      }
      
      if (stream != null)
      {
        stream.Dispose();
      }
      if (reader != null)
      {
        reader.Dispose();
      }
      return output;
    }

    /// <summary>
    /// Returns default(T) when the reply is empty or cannot be parsed as T; request errors from
    /// HTTP_POST still propagate.
    /// </summary>
    public static T JSON_POST<T>(string controller, string method, string postData, int timeout = 60000)
    {
      var data = default(T);
      var rawData = HTTP_POST(controller, method, postData, timeout);
      if (!string.IsNullOrEmpty(rawData))
      {
        try
        {
          data = JsonConvert.DeserializeObject<T>(rawData);
        }
        catch (Exception)
        {
        }
      }
      return data;
    }
  }
}
