/*
 * Runs the plugin's API calls against a local service on a loopback port, covering login, the
 * version gate, help texts, ticket issuing with the credit balance and transaction history, and
 * token refusal. ServiceFixture runs once for the class, before any of its tests. The service
 * keeps its state between tests, so the balance and transaction count seen after issuing assume no
 * other test issues tickets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ConsolidatorPlugin.Common;
using Newtonsoft.Json;
using Xunit;

namespace ConsolidatorPlugin.Tests
{
   /// <summary>
   /// Starts the service stand-in on a free loopback port and points the plugin at it before API
   /// is first used.
   /// </summary>
   public class ServiceFixture
   {
      public ServiceFixture()
      {
         // Port 0 lets the system pick a free port; the listener is stopped at once so the service
         // can bind that port.
         var probe = new TcpListener(IPAddress.Loopback, 0);
         probe.Start();
         string endPoint = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
         probe.Stop();
         // The same address string goes to the service and to the environment variable, so the
         // port and trailing slash match on both sides.
         ConsolidatorService.Service.Start(endPoint);
         Environment.SetEnvironmentVariable("CONSOLIDATOR_ENDPOINT", endPoint);
      }
   }

   /// <summary>
   /// The service-backed commands, through API with the requests that Plugin sends.
   /// </summary>
   public class ServiceTests : IClassFixture<ServiceFixture>
   {
      [Fact]
      public void SonIsAcceptedWithGreetingOrRefusedWithMessage()
      {
         // A wrong password still gets a parsed reply, with ERROR status and the reason in the
         // first message.
         var refused = API.JSON_POST<Login>(API.ACCOUNT_CONTROLLER, API.REQUEST_LOGIN_ACTION, "username=JOHNDOE&password=wrong&pcc=7TX1");
         Assert.Equal(Helper.StatusType.ERROR, refused.Status);
         Assert.Equal("Wrong password.", refused.Messages[0].ErrorMessage);

         // The username is sent in lower case here and in upper case at the other logins, and the
         // service accepts both.
         var accepted = API.JSON_POST<Login>(API.ACCOUNT_CONTROLLER, API.REQUEST_LOGIN_ACTION, "username=johndoe&password=secret&pcc=7TX1");
         Assert.Equal(Helper.StatusType.OK, accepted.Status);
         // The login token is sent back, and the display name comes as plain text rather than
         // JSON.
         Assert.Equal("John Doe", API.HTTP_POST(API.ACCOUNT_CONTROLLER, API.REQUEST_USERNAME_ACTION, "token=" + accepted.Token));
      }

      [Fact]
      public void VersionGateReadsTheServiceAnswer()
      {
         // The plugin's version passes the minimum but not the latest, so the first message names
         // the latest version and a download link is given.
         var version = new Plugin().CheckVersion();
         Assert.True(version.min_version_ok);
         Assert.False(version.last_version_ok);
         Assert.Contains("1.3.0", version.Messages[0].ErrorMessage);
         Assert.NotNull(version.download_link);

         // A reply that is not JSON reads as no reply, which the gate shows as "can not reach".
         Assert.Null(API.JSON_POST<Version>(API.HOME_CONTROLLER, API.GET_MIN_VERSION_ACTION, "version=1.2.0.0"));
      }

      [Fact]
      public void MinAndLatestVersionsAreTheServiceTexts()
      {
         // Both actions answer with bare version text, which is why reading the minimum action as
         // JSON above gives null.
         Assert.Equal("1.0.0", API.HTTP_POST(API.HOME_CONTROLLER, API.GET_MIN_VERSION_ACTION, "version=1.2.0.0"));
         Assert.Equal("1.3.0", API.HTTP_POST(API.HOME_CONTROLLER, API.GET_LATEST_VERSION_ACTION, "version=1.2.0.0"));
      }

      [Fact]
      public void HelpTextsComeAsResources()
      {
         // An empty username still returns the help resources, which are key and value pairs.
         var resources = JsonConvert.DeserializeObject<Resource[]>(API.HTTP_POST(API.HOME_CONTROLLER, API.REQUEST_RESOURCES_ACTION, "username="));
         Assert.Contains(resources, r => r.key == "ToSignOffHelp" && r.value.Contains("TCSOF"));
      }

      [Fact]
      public void IssuedTicketsShowInBalanceAndTransactions()
      {
         var login = API.JSON_POST<Login>(API.ACCOUNT_CONTROLLER, API.REQUEST_LOGIN_ACTION, "username=JOHNDOE&password=secret&pcc=7TX1");
         // Issuing for the booking returns one ticket per passenger, here two.
         string result = API.HTTP_POST(API.RESERVATION_CONTROLLER, API.ISSUE_TICKET_ACTION,
                                       string.Format("token={0}&pnr={1}&pcc={2}&xp={3}", login.Token, "ABC123", "7TX1", "12.50"));
         var tickets = JsonConvert.DeserializeObject<List<Ticket>>(result);
         Assert.Equal(new[] { "SMITH/JOHN MR", "SMITH/ANNA MRS" }, tickets.Select(t => t.PassengerName));

         string tokenBody = "token=" + login.Token;
         // The balance and count reflect the two tickets just issued; the figures fit a start of
         // 1000.00 less 2 × 262.50.
         Assert.Equal("Available credit: 475.00 EUR", API.HTTP_POST(API.CREDIT_CONTROLLER, API.REQUEST_BALANCE_ACTION, tokenBody));
         Assert.Equal("2", API.HTTP_POST(API.CREDIT_CONTROLLER, API.REQUEST_NUMBER_TRANSACTIONS_ACTION, tokenBody));
         var page = JsonConvert.DeserializeObject<AccountTransaction[]>(
            API.HTTP_POST(API.CREDIT_CONTROLLER, API.REQUEST_TRANSACTIONS_ACTION, string.Format("token={0}&position={1}", login.Token, 1)));
         Assert.Equal(new[] { "SMITH/ANNA MRS", "SMITH/JOHN MR" }, page.Select(t => t.TravellerName));
         Assert.All(page, t => Assert.Equal(262.50m, t.Amount.Value));
      }

      [Fact]
      public void RequestsWithoutValidTokenAreRefused()
      {
         // An expired token and an empty one are both refused with a text containing "Need".
         Assert.Contains("Need", API.HTTP_POST(API.RESERVATION_CONTROLLER, API.ISSUE_TICKET_ACTION, "token=expired&pnr=ABC123&pcc=7TX1"));
         Assert.Contains("Need", API.HTTP_POST(API.CREDIT_CONTROLLER, API.REQUEST_BALANCE_ACTION, "token="));
         // TCTRANSACTIONS counts the transactions first: the refusal counts as none, so the page
         // request that follows shows it.
         var count = typeof(Plugin).GetMethod("requestTransactionsNumber", BindingFlags.NonPublic | BindingFlags.Instance);
         // The counting method is a private instance method, so reflection is needed to call it
         // with an empty token.
         Assert.Equal(0, count.Invoke(new Plugin(), new object[] { "", null }));
         // The page request with the same empty token is refused as well.
         Assert.Contains("Need", API.HTTP_POST(API.CREDIT_CONTROLLER, API.REQUEST_TRANSACTIONS_ACTION, "token=&position=1"));
      }
   }
}
