/*
 * Adds a set of TC-prefixed commands to the Smartpoint terminal and answers them by calling a
 * remote HTTP service and writing formatted paragraphs back to the terminal. Once Smartpoint is
 * ready, each outgoing entry goes first to a Handler, then has its spaces removed and is matched
 * against the command patterns. Matching entries are marked handled and blanked. Session state
 * lives in fields: a LoginForm that carries the token, the PCC, sign-on and GDS seen at the last
 * TCSON, and the current transactions page. Ticket issue, balance, transactions, login and the
 * main help page first run a version check whose result decides whether they go on.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ConsolidatorPlugin.Common;
using Newtonsoft.Json;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Controls;
using Travelport.Smartpoint.Helpers.Core;
using Travelport.Smartpoint.Helpers.PNR;
using Travelport.Smartpoint.Helpers.UI;
using Travelport.Smartpoint;

namespace ConsolidatorPlugin
{
	[SmartPointPlugin(Developer = "CALLANIX", Company = "CALLANIX", Description = "Descrição", Build = "Build version of Smartpoint application")]
	public class Plugin : HostPlugin
	{
		/// <summary>
		/// Created in Execute and used by both terminal hooks, which pass each entry and each
		/// response to it before doing anything else.
		/// </summary>
		Handler handler;
		/// <summary>
		/// Carries the session token in TokenGlobal. A session is dropped by replacing this with a
		/// fresh form built with empty values, which happens when the session identity changes or
		/// the user signs off.
		/// </summary>
		public LoginForm login;
		public string usernameGlobal = "";
		/// <summary>
		/// Copied from login.TokenGlobal each time a token command runs. The page buttons of the
		/// transactions view read it later, when no terminal entry is involved.
		/// </summary>
		public string tokenGlobal = "";
		public TEControl controllerGlobal = new TEControl();
		/// <summary>
		/// One-based page number of the transactions view. TCTRANSACTIONS resets it to 1, and the
		/// Next and Previous buttons step it up or down.
		/// </summary>
		public int positionGlobal = 1;
		/// <summary>
		/// PCC, sign-on identifier and GDS recorded at the last TCSON. An entry made while any of
		/// them differs from the live session recreates the login form and so drops its token.
		/// pccGlobal is also the PCC sent with ticket issue requests.
		/// </summary>
		public string pccGlobal = "";
		public string sonGlobal = "";
		public string gdsGlobal = "";
		public TerminalEventArgs eGlobal;
		/// <summary>
		/// Help texts by key, filled from the service on TCSON. GetRunFromResources falls back to
		/// built-in text when a key is missing or empty here.
		/// </summary>
		public Dictionary<string, string> Resources = new Dictionary<string, string>();
		private Resource[] serverResourcesGlobal = new Resource[] { };

		/// <summary>
		/// Only registers for the ready event. The terminal hooks are attached later, in
		/// OnSmartpointReady.
		/// </summary>
		public override void Execute()
		{
			//Helper
			CoreHelper.Instance.OnSmartpointReady += OnSmartpointReady;

			//Sub event
			handler = new Handler();
		}

		/// <summary>
		/// Attaches both terminal hooks once Smartpoint reports that it is ready.
		/// </summary>
		void OnSmartpointReady(object sender, CoreHelperEventArgs e)
		{
			CoreHelper.Instance.TerminalCommunication.OnTerminalPreSend += OnTerminalPreSend;
			CoreHelper.Instance.TerminalCommunication.OnTerminalPreResponse += OnTerminalPreResponse;
		}

		void OnTerminalPreSend(object sender, TerminalEventArgs e)
		{
			// Runs before the TC matching below, which then reads e.TerminalEntry as the Handler
			// leaves it.
			handler.HandleInputCommand(e);

			TEControl teControl = UIHelper.Instance.CurrentTEControl;
			HostUserSettings userData = teControl.Connection.HostUserSettings;
			// Both refreshes run before the PCC and the sign-on are read, so the comparison below
			// uses the live session values.
			userData.RefreshSessionInformation();
			userData.RefreshCurrentPcc();
			string pcc = userData.CurrentPcc;
			string son = userData.CurrentSession.ActiveArea.SignOnIdentifier;
			string gds = teControl.Gds.ToString();

			// Spaces are removed before matching, so "TC SON/JOHNDOE" and "TCSON/JOHNDOE" are the
			// same command. Every pattern below ignores case.
			string entry = e.TerminalEntry.Replace(" ", string.Empty);
			// Ticket issue is TCTKP or TCTKPDTDAD. It may be followed by /CC with a literal VI, 10
			// to 20 digits, /D and four digits, and then by /XP with an amount that has one or two
			// decimals. For example, TCTKP/XP120.5 gives an empty ccfop and xp 120.5. TCTKP/XP120
			// does not match and falls through to the invalid-command branch.
			Match issueTicket = Regex.Match(entry, @"^TCTKP(?:DTDAD)?(?:(?:\/CC(?<ccfop>VI[0-9]{10,20}\/D[0-9]{4}))?(?:\/XP(?<xp>[0-9]+\.[0-9]{1,2}))?)?$", RegexOptions.IgnoreCase);
			// The slash is optional, and the name runs over letters, digits, dot, @, underscore
			// and hyphen. Nothing anchors the end, so TCSONJOHNDOE and TCSON/JOHNDOE both give the
			// name JOHNDOE.
			Match sonCommand = Regex.Match(entry, @"^TCSON\/?(?<username>[A-Z-a-z0-9.@_-]+)", RegexOptions.IgnoreCase);
			Match transactionsCommand = Regex.Match(entry, @"^TCTRANSACTIONS$", RegexOptions.IgnoreCase);
			Match availableCommand = Regex.Match(entry, @"^TCCREDIT$", RegexOptions.IgnoreCase);
			Match sofSimpleCommand = Regex.Match(entry, @"^TCSOF$", RegexOptions.IgnoreCase);
			// TCSOF followed by a slash and any text signs off exactly like plain TCSOF. The text
			// after the slash is not used.
			Match sofExtendedCommand = Regex.Match(entry, @"^TCSOF/(?<username>.*)", RegexOptions.IgnoreCase);
			Match helpVersionCommand = Regex.Match(entry, @"^TCVERSION$", RegexOptions.IgnoreCase);
			Match helpMinVersionCommand = Regex.Match(entry, @"^TCMINVERSION$", RegexOptions.IgnoreCase);
			Match helpLatestVersionCommand = Regex.Match(entry, @"^TCLATESTVERSION$", RegexOptions.IgnoreCase);
			// This pattern has no end anchor, so it also matches TCHELPSON, TCHELPISSUE and the
			// other TCHELP entries, not only TCHELP.
			Match helpMainCommand = Regex.Match(entry, @"^TCHELP", RegexOptions.IgnoreCase);
			Match helpSonCommand = Regex.Match(entry, @"^TCHELPSON$", RegexOptions.IgnoreCase);
			Match helpIssueCommand = Regex.Match(entry, @"^TCHELPISSUE$", RegexOptions.IgnoreCase);
			Match helpCreditCommand = Regex.Match(entry, @"^TCHELPCREDIT$", RegexOptions.IgnoreCase);
			Match helpTransactionsCommand = Regex.Match(entry, @"^TCHELPTRANSACTIONS$", RegexOptions.IgnoreCase);
			Match helpSofCommand = Regex.Match(entry, @"^TCHELPSOF$", RegexOptions.IgnoreCase);
			// Catch-all for any TC-prefixed entry. It is used below only to reject TC entries that
			// no command claimed.
			Match rejectOtherExpressions = Regex.Match(entry, @"^TC.*", RegexOptions.IgnoreCase);

			//Resolve commands with tmpCommandHandled
			bool tmpCommandHandled = false;
			// A change of sign-on, PCC or GDS since the last TCSON replaces the login form with an
			// empty one, so the held token is discarded. The recorded values change only on TCSON,
			// so until then this repeats on every entry.
			if (son != sonGlobal || pcc != pccGlobal || gds != gdsGlobal)
			{
				login = new LoginForm("", "", null, Helper.GetDLLVersion(false), this);
			}

			//Login Command
			if (sonCommand.Success)
			{
				string username = sonCommand.Groups["username"].Value;
				if (!string.IsNullOrEmpty(username))
				{
					// The form receives the typed name, the live PCC and the terminal control
					// before it is shown to take the password.
					login.Username = username;
					login.Pcc = pcc;
					login.Controller = e.TEControl;
					login.ShowAndFocus();
				}

				// Help texts are fetched only while the dictionary is empty. Once a TCSON has
				// loaded texts, later ones do not fetch them again.
				requestResources();

				// Recording the session identity here stops the check above from recreating the
				// form on later entries made from the same session.
				pccGlobal = pcc;
				gdsGlobal = teControl.Gds.ToString();
				sonGlobal = userData.CurrentSession.ActiveArea.SignOnIdentifier;
				tmpCommandHandled = true;

			}

			//Version Commands
			if (helpVersionCommand.Success)
			{
				GetClientCurrentVersion();
				tmpCommandHandled = true;
			}

			if (helpLatestVersionCommand.Success)
			{
				GetProductionLatestVersion();
				tmpCommandHandled = true;
			}

			if (helpMinVersionCommand.Success)
			{
				GetProductionMinVersion();
				tmpCommandHandled = true;
			}

			//Transactions and Issue Ticket commands
			if (transactionsCommand.Success)
			{
				// The token is read from the login form when the command runs, so a sign-on
				// completed since the previous command is picked up.
				tokenGlobal = login.TokenGlobal;

				// TCTRANSACTIONS always starts from the first page.
				positionGlobal = 1;
				requestTransactions(tokenGlobal, positionGlobal, e);
				tmpCommandHandled = true;
			}

			if (issueTicket.Success)
			{
				// A group that took no part in the match yields an empty string, and
				// issueTicketPlugin treats that as an absent option.
				string ccFop = issueTicket.Groups["ccfop"].Value;
				string xp = issueTicket.Groups["xp"].Value;

				tokenGlobal = login.TokenGlobal;

				issueTicketPlugin(tokenGlobal, e, ccFop, xp);
				tmpCommandHandled = true;
			}

			//Available Credits Command
			if (availableCommand.Success)
			{
				tokenGlobal = login.TokenGlobal;

				requestBalance(tokenGlobal, e);
				tmpCommandHandled = true;
			}

			//End Session Commands
			if (sofExtendedCommand.Success || sofSimpleCommand.Success)
			{
				// Both TCSOF forms share this one sign-off path.
				logout();
				tmpCommandHandled = true;
			}

			//Help Commands
			if (helpMainCommand.Success)
			{
				mainHelp();
				tmpCommandHandled = true;
			}

			if (helpSonCommand.Success)
			{
				sonHelp();
				tmpCommandHandled = true;
			}

			if (helpCreditCommand.Success)
			{
				creditHelp();
				tmpCommandHandled = true;
			}

			if (helpIssueCommand.Success)
			{
				issueHelp();
				tmpCommandHandled = true;
			}

			if (helpTransactionsCommand.Success)
			{
				transactionsHelp();
				tmpCommandHandled = true;
			}

			if (helpSofCommand.Success)
			{
				sofHelp();
				tmpCommandHandled = true;
			}

			// A TC entry that no command claimed gets an invalid-command notice. The notice shows
			// the entry with its spaces removed, and the entry is consumed like a handled command.
			if (rejectOtherExpressions.Success && !tmpCommandHandled)
			{
				string command = rejectOtherExpressions.Groups[0].Value;
				showCommandNotFound(command);
				e.Handled = true;
				e.TerminalEntry = string.Empty;
			}

			// Handled entries are flagged and blanked, so the TC text itself is not passed on as a
			// terminal entry.
			if (tmpCommandHandled)
			{
				e.Handled = true;
				e.TerminalEntry = string.Empty;
			}

		}

		void OnTerminalPreResponse(object sender, TerminalEventArgs e)
		{
			// Responses go only to the Handler. No TC logic runs on output.
			handler.HandleOutputCommand(e);
		}

		/// <summary>
		/// With a token, sign-off replaces the login form with an empty one, which drops the token.
		/// Without a token, only a notice is shown and no state changes. The recorded PCC, sign-on
		/// and GDS are kept either way.
		/// </summary>
		private void logout()
		{
			if (login.TokenGlobal != "")
			{
				login = new LoginForm("", "", null, Helper.GetDLLVersion(false), this);
				
				SmartParagraph smartParagraph = new SmartParagraph();

				Run header = Header();
				Run newLine = NewLine();
				Run loggedOff = new Run("Over and out. See you soon. " + "\n");
				Run loggedOut = new Run("You just logged off CALLANIX Consolidator. " + "\n");

				smartParagraph.Inlines.Add(header);
				smartParagraph.Inlines.Add(newLine);
				smartParagraph.Inlines.Add(loggedOff);
				smartParagraph.Inlines.Add(loggedOut);

				UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
			}
			else
			{
				SmartParagraph smartParagraph = new SmartParagraph();

				Run header = Header();
				Run newLine = NewLine();
				Run notValidSession = new Run("You need to have a valid session to logout! " + "\n");

				smartParagraph.Inlines.Add(header);
				smartParagraph.Inlines.Add(newLine);
				smartParagraph.Inlines.Add(notValidSession);

				UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
			}
		}

		/// <summary>
		/// Shows the local plugin version only. No remote call is made.
		/// </summary>
		private void GetClientCurrentVersion()
		{
			SmartParagraph smartParagraph = new SmartParagraph();

			Run header = Header();
			Run newLine = NewLine();
			Run versionResult = new Run("You're current CALLANIX Consolidator Plugin version is " + Helper.GetDLLVersion(true) + " \n");

			smartParagraph.Inlines.Add(header);
			smartParagraph.Inlines.Add(newLine);
			smartParagraph.Inlines.Add(versionResult);

			UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
		}

		/// <summary>
		/// Asks the service for the minimum required version, sending base.Version, and prints the
		/// reply text as returned. No version gate runs first.
		/// </summary>
		private void GetProductionMinVersion()
		{
			string requestBody = string.Format("version={0}", base.Version);
			string result = API.HTTP_POST(API.HOME_CONTROLLER, API.GET_MIN_VERSION_ACTION, requestBody, 60000);

			SmartParagraph smartParagraph = new SmartParagraph();

			Run header = Header();
			Run newLine = NewLine();
			Run versionResult = new Run("CALLANIX Consolidator Plugin mandatory version is " + result + " \n");

			smartParagraph.Inlines.Add(header);
			smartParagraph.Inlines.Add(newLine);
			smartParagraph.Inlines.Add(versionResult);

			UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
		}

		/// <summary>
		/// Makes the same request as GetProductionMinVersion, but to the latest-version action, and
		/// prints the reply as returned.
		/// </summary>
		private void GetProductionLatestVersion()
		{
			string requestBody = string.Format("version={0}", base.Version);
			string result = API.HTTP_POST(API.HOME_CONTROLLER, API.GET_LATEST_VERSION_ACTION, requestBody, 60000);

			SmartParagraph smartParagraph = new SmartParagraph();

			Run header = Header();
			Run newLine = NewLine();
			Run versionResult = new Run("You're current CALLANIX Consolidator Plugin recommended version is " + result + " \n");

			smartParagraph.Inlines.Add(header);
			smartParagraph.Inlines.Add(newLine);
			smartParagraph.Inlines.Add(versionResult);

			UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
		}

		/// <summary>
		/// Posts the local DLL version and returns the parsed reply. EvaluateVersion treats a null
		/// result as the service being unreachable.
		/// </summary>
		internal Version CheckVersion(bool displayInTerminal = false)
		{
			string requestBody = string.Format("version={0}", Helper.GetDLLVersion(displayInTerminal));
			Version result = API.JSON_POST<Version>(API.HOME_CONTROLLER, API.CHECK_VERSION_ACTION, requestBody, 60000);
			return result;
		}

		/// <summary>
		/// Loads server help texts into Resources on the first call that finds it empty; once
		/// filled, it is never fetched again. A key repeated in the reply would make Dictionary.Add
		/// throw.
		/// </summary>
		private void requestResources()
		{
			if (Resources == null || Resources.Count == 0)
			{
				string requestBody = string.Format("username={0}", this.usernameGlobal);
				string resultStr = API.HTTP_POST(API.HOME_CONTROLLER, API.REQUEST_RESOURCES_ACTION, requestBody, 60000);
				Resource[] resources = JsonConvert.DeserializeObject<Resource[]>(resultStr);

				if (!string.IsNullOrEmpty(resultStr))
				{
					foreach (Resource resource in resources)
					{
						Resources.Add(resource.key, resource.value);
					}
				}
			}
		}

		/// <summary>
		/// Issues tickets for the PNR open in the viewer. The checks run in order: version gate,
		/// then token, then PNR, then the request. A failed gate leaves only the version message
		/// and the footer. The reply is sorted by substring: text containing Need means
		/// authentication is required, text containing PassengerName is parsed as a JSON ticket
		/// list, and anything else is shown verbatim.
		/// </summary>
		private void issueTicketPlugin(string token, TerminalEventArgs e, string ccFOP = null, string xp = null)
		{
			string pnr = PnrHelper.Instance.CurrentPnrViewerControl.BookingFile.RecordLocator;

			Version versionResult = CheckVersion();
			bool versionOk = false;
			SmartParagraph smartParagraph = EvaluateVersion(versionResult, out versionOk);

			if (versionOk)
			{
				if (!string.IsNullOrEmpty(token))
				{
					if (pnr == null || pnr == "")
					{
						Run header = Header();

						smartParagraph.Inlines.Add(header);
						Run errorMessage = new Run("You need a PNR Context to Issue a Ticket " + "\n");
						smartParagraph.Inlines.Add(errorMessage);
					}
					else
					{
						// The PCC sent is the one recorded at TCSON, not the live one read in
						// OnTerminalPreSend. Options are appended only when present; for example,
						// xp 120.50 adds &xp=120.50.
						string requestBody = string.Format("token={0}&pnr={1}&pcc={2}", token, pnr, pccGlobal);
						requestBody += string.IsNullOrEmpty(ccFOP) ? "" : string.Format("&ccfop={0}", ccFOP);
						requestBody += string.IsNullOrEmpty(xp) ? "" : string.Format("&xp={0}", xp);
						string result = API.HTTP_POST(API.RESERVATION_CONTROLLER, API.ISSUE_TICKET_ACTION, requestBody, 60000);

						// Need is tested before PassengerName, so a reply that contains both is
						// shown as an authentication prompt.
						if (result.Contains("Need"))
						{
							Run header = Header();

							smartParagraph.Inlines.Add(header);
							smartParagraph.Inlines.Add(NewLine());
							smartParagraph.Inlines.Add(NeedAuthentication());
						}
						else if (result.Contains("PassengerName"))
						{
							Run header = Logged();

							smartParagraph.Inlines.Add(header);
							Run newLine = NewLine();
							Run ticketMessage = new Run("Ticket(s) successfully issued: " + "\n");
							smartParagraph.Inlines.Add(ticketMessage);
							smartParagraph.Inlines.Add(newLine);

							List<Ticket> tickets = JsonConvert.DeserializeObject<List<Ticket>>(result);
							// Each column is left-aligned and padded to 20 characters. Longer
							// values push later columns to the right instead of being cut.
							Run ticketTitle = new Run(string.Format("{0,-20} {1,-20} {2, -20}", "Passenger Name", "Plating Carrier", "Ticket Number"));

							smartParagraph.Inlines.Add(ticketTitle);
							smartParagraph.Inlines.Add(NewLine());

							foreach (Ticket ticket in tickets)
							{
								Run ticketLine = new Run(string.Format("{0,-20} {1,-20} {2, -20}", ticket.PassengerName, ticket.PlatingCarrier, ticket.TicketNumber));

								smartParagraph.Inlines.Add(ticketLine);
								smartParagraph.Inlines.Add(NewLine());
							}
						}
						else
						{
							Run header = Logged();
							smartParagraph.Inlines.Add(header);
							Run newLine = NewLine();
							smartParagraph.Inlines.Add(newLine);

							// Any other reply, such as an error text from the service, is shown
							// exactly as received.
							Run errorMessage = new Run(result);
							smartParagraph.Inlines.Add(errorMessage);
						}
					}
				}
				else
				{
					smartParagraph.Inlines.Add(Header());
					smartParagraph.Inlines.Add(NewLine());
					smartParagraph.Inlines.Add(NeedAuthentication());
				}
			}
			// Every outcome ends with a blank line and the TCHELP footer before it is written.
			smartParagraph.Inlines.Add(NewLine());
			smartParagraph.Inlines.AddRange(Footer());

			UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
		}

		/// <summary>
		/// Shows the balance text from the service. The heading is the plain one when the reply
		/// contains Need and the logged-in one otherwise; the reply itself is shown in both cases.
		/// An empty token is still sent, and the reply decides the outcome.
		/// </summary>
		private void requestBalance(string token, TerminalEventArgs e)
		{
			Version versionResult = CheckVersion();
			bool versionOk = false;
			SmartParagraph smartParagraph = EvaluateVersion(versionResult, out versionOk);

			if (versionOk)
			{
				string requestBody = string.Format("token={0}", token);
				string balance = API.HTTP_POST(API.CREDIT_CONTROLLER, API.REQUEST_BALANCE_ACTION, requestBody, 60000);

				if (balance.Contains("Need"))
				{
					smartParagraph.Inlines.Add(Header());
				}
				else
				{
					smartParagraph.Inlines.Add(Logged());
				}

				Run balanceMessage = new Run(balance);
				smartParagraph.Inlines.Add(NewLine());
				smartParagraph.Inlines.Add(balanceMessage);
				smartParagraph.Inlines.Add(NewLine());
			}

			smartParagraph.Inlines.Add(NewLine());
			smartParagraph.Inlines.AddRange(Footer());

			UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
		}

		/// <summary>
		/// Returns the total count that buildTransactions uses to decide whether a Next button is
		/// shown.
		/// </summary>
		private int requestTransactionsNumber(string token, TerminalEventArgs e)
		{
			string requestBody = string.Format("token={0}", token);
			// Any reply that is not a bare integer, such as an authentication message, counts as 0;
			// the transactions request that follows then shows the message.
			int.TryParse(API.HTTP_POST(API.CREDIT_CONTROLLER, API.REQUEST_NUMBER_TRANSACTIONS_ACTION, requestBody, 60000), out int number);

			return number;
		}

		/// <summary>
		/// Writes the version notice, if there is one, as new content first. The page, or just the
		/// footer when the gate failed, follows it. The new-content flag is set for that second
		/// write only when nothing was written before it.
		/// </summary>
		private void requestTransactions(string token, int position, TerminalEventArgs e)
		{
			Version versionResult = CheckVersion();
			bool versionOk = false;
			SmartParagraph smartParagraph = EvaluateVersion(versionResult, out versionOk);

			if (smartParagraph.Inlines.Count > 0)
			{
				UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
			}

			SmartParagraph smartParagraphResult = null;
			if (versionOk)
			{
				smartParagraphResult = buildTransactions(token, position);
			}
			else
			{
				smartParagraphResult = new SmartParagraph();
				smartParagraphResult.Inlines.Add(NewLine());
				smartParagraphResult.Inlines.AddRange(Footer());
			}

			bool forceNew = smartParagraph.Inlines.Count == 0;
			UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraphResult, forceNew);
		}
		/// <summary>
		/// Builds one page of transactions. It asks for the total count and for the page at
		/// position, then lists each entry as an agency line, an amount line and a description. The
		/// buttons read positionGlobal rather than position; every caller here passes
		/// positionGlobal, so the two agree.
		/// </summary>
		private SmartParagraph buildTransactions(string token, int position)
		{
			int transactionsNumber = requestTransactionsNumber(token, eGlobal);

			string requestBody = string.Format("token={0}&position={1}", token, position);
			string transactions = API.HTTP_POST(API.CREDIT_CONTROLLER, API.REQUEST_TRANSACTIONS_ACTION, requestBody, 60000);

			SmartParagraph smartParagraph = new SmartParagraph();

			if (transactions.Contains("Need"))
			{
				smartParagraph.Inlines.Add(Header());
				smartParagraph.Inlines.Add(NewLine());
				smartParagraph.Inlines.Add(NeedAuthentication());
			}
			else
			{
				AccountTransaction[] accountTransaction = JsonConvert.DeserializeObject<AccountTransaction[]>(transactions);

				Run loggedIn = Logged();
				Run header = new Run("Agency Transactions" + " \n");
				Run newLine = NewLine();
				smartParagraph.Inlines.Add(loggedIn);
				smartParagraph.Inlines.Add(header);
				smartParagraph.Inlines.Add(newLine);

				foreach (AccountTransaction account in accountTransaction)
				{
					// Null fields become empty strings, so the concatenations and emptiness checks
					// below see a single form.
					account.AgencyName = account.AgencyName ?? string.Empty;
					account.LocatorCode = account.LocatorCode ?? string.Empty;
					account.TravellerName = account.TravellerName ?? string.Empty;
					account.TransactionDesc = account.TransactionDesc ?? string.Empty;

					Run runAgencyName = new Run(account.AgencyName + " \n");
					Run runAmount;
					// An entry with neither traveller nor locator shows only the amount, e.g. "150
					// EUR". Otherwise it shows, for example, "ABC123 | 150 EUR | DOE/JOHN".
					if (string.IsNullOrEmpty(account.TravellerName) && string.IsNullOrEmpty(account.LocatorCode))
					{
						runAmount = new Run(account.Amount.Value + " " + account.Amount.Currency + " \n");
					}
					else
					{
						runAmount = new Run(account.LocatorCode + " | " + account.Amount.Value + " " + account.Amount.Currency + " | " + account.TravellerName + " \n");
					}
					
					Run runTransactionType = new Run(account.TransactionDesc + " \n");
					Run newLineTransaction = NewLine();
					smartParagraph.Inlines.Add(runAgencyName);
					smartParagraph.Inlines.Add(runAmount);
					smartParagraph.Inlines.Add(runTransactionType);
					smartParagraph.Inlines.Add(newLineTransaction);
				}

				// Pages hold ten entries. Previous appears from page 2 on, since 1 * 10 > 10 is
				// false and 2 * 10 > 10 is true.
				if (positionGlobal * 10 > 10)
				{
					Button buttonPrevious = new Button();
					buttonPrevious.Content = "Previous";
					buttonPrevious.Click += requestTransactionsPrevious;
					buttonPrevious.Width = 90;

					InlineUIContainer buttoncontent = new InlineUIContainer();
					buttoncontent.Child = buttonPrevious;

					smartParagraph.Inlines.Add(buttoncontent);
				}

				// Next appears while the entries up to this page fall short of the total. With 25
				// transactions, page 2 gives 20 < 25 and shows Next, while page 3 gives 30 and
				// hides it.
				if (positionGlobal * 10 < transactionsNumber)
				{
					Button buttonNext = new Button();
					buttonNext.Content = "Next";
					buttonNext.Click += requestTransactionsNext;
					buttonNext.Width = 90;

					InlineUIContainer buttoncontent = new InlineUIContainer();
					buttoncontent.Child = buttonNext;

					smartParagraph.Inlines.Add(buttoncontent);
				}
				smartParagraph.Inlines.Add(NewLine());
			}

			smartParagraph.Inlines.Add(NewLine());
			smartParagraph.Inlines.AddRange(Footer());

			return smartParagraph;
		}

		/// <summary>
		/// Click handler that moves the shared page index and redraws the page as new content, with
		/// no version check. It takes EventArgs, which still fits the RoutedEventArgs signature of
		/// Click through delegate contravariance.
		/// </summary>
		void requestTransactionsNext(object sender, EventArgs e)
		{
			// The page index is kept in plugin state; TCTRANSACTIONS sets it back to the first page.
			positionGlobal++;

			SmartParagraph smartParagraph = buildTransactions(tokenGlobal, positionGlobal);

			UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
		}

		/// <summary>
		/// Steps back one page. The button is added only when positionGlobal was above 1 at build
		/// time.
		/// </summary>
		void requestTransactionsPrevious(object sender, RoutedEventArgs e)
		{
			positionGlobal--;

			SmartParagraph smartParagraph = buildTransactions(tokenGlobal, positionGlobal);

			UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
		}

		/// <summary>
		/// Hides the form, runs the version gate, then posts the credentials with each value
		/// URI-escaped. token stays empty unless the service accepts the login. Returns the
		/// paragraph to show and leaves writing it to the caller.
		/// </summary>
		internal SmartParagraph Login(string username, string password, string pcc, out string token)
		{
			login.Hide();

			token = string.Empty;

			Run header = Header();
			Run loggedIn = Logged();
			Run newLine = NewLine();

			Version versionResult = CheckVersion();
			bool versionOk = false;
			SmartParagraph smartParagraph = EvaluateVersion(versionResult, out versionOk);

			if (versionOk)
			{
				// Escaping stops characters such as & or = in a password from splitting the form
				// body; for example, a&b is sent as a%26b.
				string requestBody = string.Format("username={0}&password={1}&pcc={2}", Uri.EscapeDataString(username), Uri.EscapeDataString(password), Uri.EscapeDataString(pcc));

				Login loginResult = null;

				try
				{
					loginResult = API.JSON_POST<Login>(API.ACCOUNT_CONTROLLER, API.REQUEST_LOGIN_ACTION, requestBody, 60000);
				}
				catch(System.Net.WebException)
				{
					smartParagraph.Inlines.Add(Header());
					Run message = new Run("The connection timed out.");
					smartParagraph.Inlines.Add(message);
				}

				if (loginResult != null)
				{
					// A Status of ERROR means a rejected login. Only the first message is shown, and
					// an empty string is shown when the service sends no messages.
					if (loginResult.Status == Helper.StatusType.ERROR)
					{
						string result = loginResult.Messages != null && loginResult.Messages.Count > 0 ? loginResult.Messages[0].ErrorMessage : "";
						smartParagraph.Inlines.Add(header);

						smartParagraph.Inlines.Add(newLine);

						smartParagraph.Inlines.Add(result);
						smartParagraph.Inlines.Add(NewLine());

					}
					else
					{
						// On success, the token goes out through the out parameter and is used to
						// fetch the display name. A failed name lookup gives an empty name, so the
						// greeting reads "Hi !".
						token = loginResult.Token;
						string username1 = requestUsername(token);

						smartParagraph.Inlines.Add(loggedIn);
						Run userName = new Run("Hi " + username1 + "!");
						smartParagraph.Inlines.Add(userName);
					}
				}
			}

			return smartParagraph;
		}

		/// <summary>
		/// Returns the service reply for the token, or an empty string if the request throws for
		/// any reason.
		/// </summary>
		private string requestUsername(string token)
		{
			string result = "";

			try
			{
				string requestBody = string.Format("token={0}", token);
				result = API.HTTP_POST(API.ACCOUNT_CONTROLLER, API.REQUEST_USERNAME_ACTION, requestBody, 60000);
			}
			catch(Exception)
			{
				result = "";
			}
			
			return result;
		}

		/// <summary>
		/// Lists the help commands as clickable terminal entries. The version check runs only for
		/// its notice: the list is shown whether or not it passed. Command labels are padded to 20
		/// characters so the descriptions start in one column.
		/// </summary>
		private void mainHelp()
		{
			Version versionResult = CheckVersion();
			bool versionOk = false;
			SmartParagraph smartParagraph = EvaluateVersion(versionResult, out versionOk);

			SmartRunHyperlink SonRunCommand = Helper.CreateSmartTerminalCommand("TCHELPSON           ", "TCHELPSON");
			SmartRunHyperlink IssueRunCommand = Helper.CreateSmartTerminalCommand("TCHELPISSUE         ", "TCHELPISSUE");
			SmartRunHyperlink CreditRunCommand = Helper.CreateSmartTerminalCommand("TCHELPCREDIT        ", "TCHELPCREDIT");
			SmartRunHyperlink TransactionsRunCommand = Helper.CreateSmartTerminalCommand("TCHELPTRANSACTIONS  ", "TCHELPTRANSACTIONS");
			SmartRunHyperlink SofRunCommand = Helper.CreateSmartTerminalCommand("TCHELPSOF           ", "TCHELPSOF");

			Run SonRunText = new Run("how to login" + " \n");
			Run IssueRunText = new Run("how to issue tickets" + " \n");
			Run CreditRunText = new Run("how to check available credits" + " \n");
			Run TransactionsRunText = new Run("how to check transactions" + " \n");
			Run SofRunText = new Run("how to sign off" + " \n");

			SonRunText.BaselineAlignment = BaselineAlignment.Center;
			IssueRunText.BaselineAlignment = BaselineAlignment.Center;
			CreditRunText.BaselineAlignment = BaselineAlignment.Center;
			TransactionsRunText.BaselineAlignment = BaselineAlignment.Center;
			SofRunText.BaselineAlignment = BaselineAlignment.Center;

			// The heading shows the logged-in line when the form holds a token.
			Run header = string.IsNullOrEmpty(login.TokenGlobal) ? Header() : Logged();
			smartParagraph.Inlines.Add(header);
			smartParagraph.Inlines.Add(HelpHeader());
			smartParagraph.Inlines.Add(NewLine());
			smartParagraph.Inlines.Add(new Run("Help Commands" + " \n"));
			smartParagraph.Inlines.Add(NewLine());

			smartParagraph.Inlines.Add(SonRunCommand);
			smartParagraph.Inlines.Add(SonRunText);
			smartParagraph.Inlines.Add(IssueRunCommand);
			smartParagraph.Inlines.Add(IssueRunText);
			smartParagraph.Inlines.Add(CreditRunCommand);
			smartParagraph.Inlines.Add(CreditRunText);
			smartParagraph.Inlines.Add(TransactionsRunCommand);
			smartParagraph.Inlines.Add(TransactionsRunText);
			smartParagraph.Inlines.Add(SofRunCommand);
			smartParagraph.Inlines.Add(SofRunText);
			smartParagraph.Inlines.Add(NewLine());
			smartParagraph.Inlines.AddRange(Footer());

			UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
		}

		/// <summary>
		/// The texts come from GetRunFromResources, so server texts loaded at TCSON replace the
		/// built-in ones. Each run already ends in its own line break.
		/// </summary>
		private void issueHelp()
		{
			SmartParagraph smartParagraph = new SmartParagraph();

			Run newLine11 = NewLine();
			Run newLine12 = NewLine();
			Run newLine13 = NewLine();

			Run header = HelpHeader();
			Run helpIssue1 = GetRunFromResources("ToIssueHelp1");
			Run helpIssue2 = GetRunFromResources("ToIssueHelp2");
			
			smartParagraph.Inlines.Add(header);
			smartParagraph.Inlines.Add(newLine11);
			smartParagraph.Inlines.Add(helpIssue1);
			smartParagraph.Inlines.Add(newLine12);
			smartParagraph.Inlines.Add(helpIssue2);
			smartParagraph.Inlines.Add(newLine13);
			smartParagraph.Inlines.AddRange(Footer());

			UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
		}

		/// <summary>
		/// Unlike the other help pages, this text is fixed and never comes from Resources.
		/// </summary>
		private void creditHelp()
		{
			SmartParagraph smartParagraph = new SmartParagraph();

			Run newLine21 = NewLine();
			Run newLine22 = NewLine();
			Run header = HelpHeader();
			Run help = new Run("To know what is the available credit you have at CALLANIX Consolidator, enter the command TCCREDIT and CALLANIX Consolidator will retrieve the credit your sub-agency has available." + " \n");

			smartParagraph.Inlines.Add(header);
			smartParagraph.Inlines.Add(newLine22);
			smartParagraph.Inlines.Add(help);
			smartParagraph.Inlines.Add(newLine21);
			smartParagraph.Inlines.AddRange(Footer());

			UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
		}

		private void transactionsHelp()
		{
			SmartParagraph smartParagraph = new SmartParagraph();

			Run newLine31 = NewLine();
			Run newLine32 = NewLine();
			Run header = HelpHeader();
			Run help = GetRunFromResources("TransactionHelp");

			smartParagraph.Inlines.Add(header);
			smartParagraph.Inlines.Add(newLine31);
			smartParagraph.Inlines.Add(help);
			smartParagraph.Inlines.Add(newLine32);
			smartParagraph.Inlines.AddRange(Footer());

			UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
		}

		/// <summary>
		/// ToSignInHelp1 and ToSignInHelp2 are added with no blank line between them. Each still
		/// ends in the line break that GetRunFromResources appends.
		/// </summary>
		private void sonHelp()
		{
			SmartParagraph smartParagraph = new SmartParagraph();
			Run newLine41 = NewLine();
			Run header = HelpHeader();
			Run helpSon1 = GetRunFromResources("ToSignInHelp1");
			Run helpSon2 = GetRunFromResources("ToSignInHelp2");
			Run newLine42 = NewLine();
			Run newLine43 = NewLine();
			Run helpSon3 = GetRunFromResources("ToSignInHelp3");

			smartParagraph.Inlines.Add(header);
			smartParagraph.Inlines.Add(newLine41);
			smartParagraph.Inlines.Add(helpSon1);
			smartParagraph.Inlines.Add(helpSon2);
			smartParagraph.Inlines.Add(newLine42);
			smartParagraph.Inlines.Add(helpSon3);
			smartParagraph.Inlines.Add(newLine43);
			smartParagraph.Inlines.AddRange(Footer());

			UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
		}
		
		private void sofHelp()
		{
			SmartParagraph smartParagraph = new SmartParagraph();

			Run newLine51 = NewLine();
			Run newLine52 = NewLine();

			Run header = HelpHeader();
			Run helpSof = GetRunFromResources("ToSignOffHelp");

			smartParagraph.Inlines.Add(header);
			smartParagraph.Inlines.Add(newLine51);
			smartParagraph.Inlines.Add(helpSof);
			smartParagraph.Inlines.Add(newLine52);
			smartParagraph.Inlines.AddRange(Footer());

			UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
		}

		/// <summary>
		/// The header starts with a line break, and neither a version check nor a session check
		/// runs.
		/// </summary>
		private void showCommandNotFound(string command)
		{
			SmartParagraph smartParagraph = new SmartParagraph();

			Run header = new Run("\nCALLANIX Consolidator Plugin" + " \n");
			Run commandNotFound = new Run("Invalid command " + command + " \n");

			smartParagraph.Inlines.Add(header);
			smartParagraph.Inlines.Add(commandNotFound);
			smartParagraph.Inlines.AddRange(Footer());

			UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, smartParagraph, true);
		}

		/// <summary>
		/// Turns a version reply into a notice and a go or stop flag. A null reply gives an
		/// unreachable notice and stop. Below the minimum gives the first message plus download and
		/// help links, and stop. At or above the minimum but not the latest gives the message and
		/// links with no heading, and go. Otherwise the paragraph is empty and the flag is go;
		/// requestTransactions uses that emptiness to tell that nothing was shown.
		/// </summary>
		internal SmartParagraph EvaluateVersion(Version versionResult, out bool shouldProceed)
		{
			shouldProceed = false;
			SmartParagraph smartParagraph = new SmartParagraph();
			if (versionResult == null)
			{
				Run header = Header();
				Run newLine = NewLine();
				Run error1 = new Run("At this moment we can not reach CALLANIX Consolidator, please try again\u200B in a few minutes. " + "\n");
				Run error2 = new Run("If the error persists,\u200B please let us know by emailing our support team at support@plugin-help.example. " + "\n");

				smartParagraph.Inlines.Add(header);
				smartParagraph.Inlines.Add(newLine);
				smartParagraph.Inlines.Add(error1);
				smartParagraph.Inlines.Add(error2);

			}
			else
			{
				Run header = Header();
				Run newLine = NewLine();
				Run separator = new Run(" | ");
				if (!versionResult.min_version_ok)
				{
					smartParagraph.Inlines.Add(header);
					smartParagraph.Inlines.Add(newLine);

					// Only the first message is shown; when there are none, the text is empty.
					Run error = new Run(versionResult.Messages.Count > 0 ? versionResult.Messages[0].ErrorMessage : "");

					smartParagraph.Inlines.Add(error);

					SmartRunHyperlink download = Helper.CreateSmartBrowserLink("DOWNLOAD", versionResult.download_link);
					SmartRunHyperlink help = Helper.CreateSmartBrowserLink("LEARN MORE", versionResult.help_link);

					smartParagraph.Inlines.Add(NewLine());
					smartParagraph.Inlines.Add(download);
					smartParagraph.Inlines.Add(separator);
					smartParagraph.Inlines.Add(help);
					smartParagraph.Inlines.Add(NewLine());
					smartParagraph.Inlines.Add(NewLine());
				}
				else
				{
					if (!versionResult.last_version_ok)
					{
						Run error = new Run(versionResult.Messages.Count > 0 ? versionResult.Messages[0].ErrorMessage : "");

						smartParagraph.Inlines.Add(error);

						SmartRunHyperlink download = Helper.CreateSmartBrowserLink("DOWNLOAD", versionResult.download_link);
						SmartRunHyperlink help = Helper.CreateSmartBrowserLink("LEARN MORE", versionResult.help_link);

						smartParagraph.Inlines.Add(NewLine());
						smartParagraph.Inlines.Add(download);
						smartParagraph.Inlines.Add(separator);
						smartParagraph.Inlines.Add(help);
						smartParagraph.Inlines.Add(NewLine());
						smartParagraph.Inlines.Add(NewLine());
					}
					shouldProceed = true;
				}
			}
			return smartParagraph;
		}

		#region ### Strings and shortcuts


		/// <summary>
		/// Each helper returns a new Run on every call. A WPF inline can have only one parent
		/// collection, so a single instance cannot be added twice.
		/// </summary>
		internal static Run Header()
		{
			return new Run("CALLANIX Consolidator Plugin" + " \n");
		}

		internal static Run HelpHeader()
		{
			return new Run("CALLANIX Consolidator Plugin Help" + " \n");
		}

		internal static Run Logged()
		{
			return new Run("Logged in CALLANIX Consolidator" + " \n");
		}

		/// <summary>
		/// Returned as a list for AddRange. The middle item is a clickable TCHELP terminal command
		/// set between the quotes.
		/// </summary>
		internal static IList<Run> Footer()
		{
			var paragraph = new List<Run>();
			paragraph.Add(new Run("To access help center enter “"));
			paragraph.Add(Helper.CreateSmartTerminalCommand("TCHELP", "TCHELP"));
			paragraph.Add(new Run("”" + ". " + "\n"));
			return paragraph;
		}

		internal static Run NewLine()
		{
			return new Run("\n");
		}

		internal static Run NeedAuthentication()
		{
			return new Run("Need authentication!" + " \n");
		}

		#endregion
		/// <summary>
		/// Looks the key up in Resources first. A missing or empty server text falls back to the
		/// built-in text, and an unknown key yields empty text. The run holds the text, a space
		/// and, when newLine is true, a line break; for example, ToSignOffHelp gives the sign-off
		/// text followed by " \n".
		/// </summary>
		private Run GetRunFromResources(string key, bool newLine = true)
		{
			string result = string.Empty;

			if (Resources != null && Resources.Count > 0)
			{
				// TryGetValue sets result to null when the key is absent, and the emptiness check
				// below treats that like an empty text.
				Resources.TryGetValue(key, out result);
			}
			
			//Default messages
			if(string.IsNullOrEmpty(result))
			{
				switch (key)
				{
					case "ToIssueHelp1":
						result = "To issue a ticket, retrieve the PNR for which you want to issue ticket(s) and then enter the command TCTKPDTDAD or TCTKP.";
						break;
					case "ToIssueHelp2":
						result = "CALLANIX Consolidator will issue the tickets following the same exact logic as if it was being issued in CALLANIX Consolidator directly and additionally adds two specific remarks which indicate that tickets have been issued via CALLANIX Consolidator Plugin and by which SON & PCC/SID.";
						break;
					case "TransactionHelp":
						result = "To access the transactions made through CALLANIX Consolidator (which include transactions done directly in CALLANIX Consolidator and transactions made via CALLANIX Consolidator Plugin), enter the command TCTRANSACTIONS and the 10 latest transactions will be displayed in the terminal. Use “Previous” and “Next” links to navigate between transaction result pages.";
						break;
					case "ToSignInHelp1":
						result = "To log in CALLANIX Consolidator Plugin, enter the command TCSON/ or TCSON followed by your CALLANIX Consolidator username.";
						break;
					case "ToSignInHelp2":
						result = "Ex: TCSON/JOHNDOE or TCSONJOHNDOE";
						break;
					case "ToSignInHelp3":
						result = "After entering the username, the application will open an input window requesting you to enter the respective CALLANIX Consolidator’s password.";
						break;
					case "ToSignOffHelp":
						result = "To sign off CALLANIX Consolidator Plugin, just enter the command TCSOF.";
						break;
					// An unknown key produces a run holding only the separator space and the line
					// break.
					default:
						result = "";
						break;
				}
			}
			return new Run(string.Format("{0} {1}", result, newLine ? "\n" : ""));
		}
	}
}
