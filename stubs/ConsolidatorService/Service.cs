// Stand-in for the consolidator web service, which can't be had here: a small working
// replacement on HttpListener. It answers the actions the plugin posts as form data to
// EndPoint + controller + "/" + action, computing each reply from the request and from
// data.json (users, agencies, versions, help texts) and bookings.json (the host stand-in's
// booking files, with a fare per passenger). Sessions, tickets, credit and transactions live in
// memory and change as tickets are issued.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace ConsolidatorService
{
   public class Service
   {
      private const string NeedAuthentication = "Need authentication!";

      private readonly HttpListener listener = new HttpListener();
      private readonly Data data = Load<Data>("data.json");
      private readonly List<Booking> bookings = Load<List<Booking>>("bookings.json");
      private readonly Dictionary<string, User> sessions = new Dictionary<string, User>();
      private readonly HashSet<string> ticketed = new HashSet<string>();
      private long lastTicketNumber = 2350000000000;

      /// <summary>
      /// Serves at the prefix given as the argument, http://127.0.0.1:5080/ by default.
      /// </summary>
      public static void Main(string[] args)
      {
         string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
         Start(prefix);
         Console.WriteLine("Consolidator service stand-in listening on " + prefix);
         Thread.Sleep(Timeout.Infinite);
      }

      /// <summary>
      /// Listens at prefix and answers one request at a time on a background thread.
      /// </summary>
      public static void Start(string prefix)
      {
         var service = new Service();
         service.listener.Prefixes.Add(prefix);
         service.listener.Start();
         new Thread(service.Serve) { IsBackground = true }.Start();
      }

      private static T Load<T>(string name)
      {
         return JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name)));
      }

      private void Serve()
      {
         while (true)
         {
            var context = listener.GetContext();
            var form = new Dictionary<string, string>();
            using (var reader = new StreamReader(context.Request.InputStream))
            {
               foreach (string pair in reader.ReadToEnd().Split('&'))
               {
                  string[] parts = pair.Split(new[] { '=' }, 2);
                  if (parts.Length == 2)
                     form[parts[0]] = WebUtility.UrlDecode(parts[1]);
               }
            }

            string reply;
            try
            {
               reply = Answer(context.Request.Url.AbsolutePath.Trim('/'), form);
               if (reply == null)
               {
                  context.Response.StatusCode = 404;
                  reply = "Unknown action.";
               }
            }
            catch (Exception ex)
            {
               context.Response.StatusCode = 500;
               reply = ex.Message;
            }
            byte[] body = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
         }
      }

      /// <summary>
      /// The reply to controller/action, or null for an unknown action.
      /// </summary>
      private string Answer(string action, Dictionary<string, string> form)
      {
         User user;
         sessions.TryGetValue(Value(form, "token") ?? string.Empty, out user);
         Agency agency = user == null ? null : data.Agencies.First(a => a.Name == user.Agency);

         switch (action)
         {
            case "Account/SPRequestLogin":
               return Login(form["username"], form["password"]);
            case "Account/RequestUsernamePlugin":
               return user == null ? string.Empty : user.Name;
            case "Home/SPCheckVersion":
               return CheckVersion(new System.Version(form["version"]));
            case "Home/SPGetMinVersion":
               return data.MinVersion;
            case "Home/SPGetLatestVersion":
               return data.LatestVersion;
            case "Home/RequestResources":
               return JsonConvert.SerializeObject(data.Help.Select(h => new { key = h.Key, value = h.Value }));
            case "Reservation/IssueTicketPlugin":
               return user == null ? NeedAuthentication : IssueTickets(agency, form);
            case "Credit/RequestBalance":
               return user == null ? NeedAuthentication
                                   : string.Format(CultureInfo.InvariantCulture, "Available credit: {0:0.00} {1}", agency.Credit, agency.Currency);
            case "Credit/RequestNumberTransactions":
               return user == null ? NeedAuthentication : agency.Transactions.Count.ToString();
            case "Credit/RequestTransactions":
               // Pages of 10 from position 1, newest first.
               return user == null ? NeedAuthentication
                                   : JsonConvert.SerializeObject(Enumerable.Reverse(agency.Transactions)
                                                                           .Skip((int.Parse(form["position"]) - 1) * 10).Take(10));
            default:
               return null;
         }
      }

      private static string Value(Dictionary<string, string> form, string key)
      {
         string value;
         return form.TryGetValue(key, out value) ? value : null;
      }

      private string Login(string username, string password)
      {
         var user = data.Users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
         if (user == null || user.Password != password)
         {
            string message = user == null ? string.Format("Unknown user {0}.", username) : "Wrong password.";
            return JsonConvert.SerializeObject(new { Status = "ERROR", Messages = new[] { new { ErrorMessage = message } } });
         }
         string token = Guid.NewGuid().ToString("N");
         sessions[token] = user;
         return JsonConvert.SerializeObject(new { Status = "OK", Token = token });
      }

      private string CheckVersion(System.Version version)
      {
         bool minimumOk = version >= new System.Version(data.MinVersion);
         bool latestOk = version >= new System.Version(data.LatestVersion);
         if (minimumOk && latestOk)
            return JsonConvert.SerializeObject(new { min_version_ok = true, last_version_ok = true });

         string message = minimumOk
            ? string.Format("Version {0} of the plugin is available.", data.LatestVersion)
            : string.Format("Version {0} of the plugin is no longer supported: please install version {1}.", version, data.LatestVersion);
         return JsonConvert.SerializeObject(new
         {
            min_version_ok = minimumOk,
            last_version_ok = latestOk,
            Messages = new[] { new { ErrorMessage = message } },
            download_link = data.DownloadLink,
            help_link = data.HelpLink
         });
      }

      /// <summary>
      /// One ticket per passenger, each costing the fare plus xp; the agency's credit pays unless
      /// a card (ccfop) does, and each ticket becomes one of the agency's transactions.
      /// </summary>
      private string IssueTickets(Agency agency, Dictionary<string, string> form)
      {
         string pnr = form["pnr"];
         var booking = bookings.FirstOrDefault(b => string.Equals(b.RecordLocator, pnr, StringComparison.OrdinalIgnoreCase));
         if (booking == null)
            return string.Format("PNR {0} was not found.", pnr);
         if (ticketed.Contains(booking.RecordLocator))
            return string.Format("PNR {0} is already ticketed.", booking.RecordLocator);

         string xp = Value(form, "xp");
         decimal price = booking.Fare + (xp == null ? 0 : decimal.Parse(xp, CultureInfo.InvariantCulture));
         decimal total = price * booking.Passengers.Count;
         bool card = Value(form, "ccfop") != null;
         if (!card && agency.Credit < total)
            return string.Format(CultureInfo.InvariantCulture, "Not enough credit: {0:0.00} {2} available, {1:0.00} {2} to pay.",
                                 agency.Credit, total, agency.Currency);

         ticketed.Add(booking.RecordLocator);
         if (!card)
            agency.Credit -= total;
         var tickets = new List<object>();
         foreach (string passenger in booking.Passengers)
         {
            string number = (++lastTicketNumber).ToString();
            tickets.Add(new { PassengerName = passenger, PlatingCarrier = booking.AirSegments[0].CarrierCode, TicketNumber = number });
            agency.Transactions.Add(new
            {
               AgencyName = agency.Name,
               LocatorCode = booking.RecordLocator,
               TravellerName = passenger,
               TransactionDesc = string.Format("Ticket {0} paid {1}", number, card ? "by card" : "from credit"),
               Amount = new { Value = price, Currency = agency.Currency }
            });
         }
         return JsonConvert.SerializeObject(tickets);
      }
   }

   internal class Data
   {
      public string MinVersion { get; set; }
      public string LatestVersion { get; set; }
      public string DownloadLink { get; set; }
      public string HelpLink { get; set; }
      public List<User> Users { get; set; }
      public List<Agency> Agencies { get; set; }
      public Dictionary<string, string> Help { get; set; }
   }

   internal class User
   {
      public string Username { get; set; }
      public string Password { get; set; }
      public string Name { get; set; }
      public string Agency { get; set; }
   }

   internal class Agency
   {
      public Agency()
      {
         Transactions = new List<object>();
      }

      public string Name { get; set; }
      public decimal Credit { get; set; }
      public string Currency { get; set; }
      [JsonIgnore]
      public List<object> Transactions { get; private set; }
   }

   internal class Booking
   {
      public string RecordLocator { get; set; }
      public List<string> Passengers { get; set; }
      public decimal Fare { get; set; }
      public List<Segment> AirSegments { get; set; }
   }

   internal class Segment
   {
      public string CarrierCode { get; set; }
   }
}
