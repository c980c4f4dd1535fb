/*
 * Interprets terminal entries that begin with #CS and answers them inside the Smartpoint terminal.
 * HandleInputCommand extracts the text after the prefix, runs one of a fixed set of subcommands,
 * and marks the entry handled. The WINDOW subcommand opens a single shared dialog that hosts the
 * PNR retrieval view. The dialog's state lives in static fields and is mirrored into the process
 * environment variable csWindow, which POPUP reports.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using ConsolidatorPlugin.ViewModels;
using ConsolidatorPlugin.Views;
using Travelport.Smartpoint;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Helpers.UI;
using Travelport.TravelData;

namespace ConsolidatorPlugin.Common
{
   class Handler
   {
      private const string Trigger = "#CS";
      /// <summary>
      /// Static, so every Handler instance shares one dialog; both fields are null while no window
      /// is open.
      /// </summary>
      private static ISmartDialogWindow spWindow;
      private static RetrievePNRView csWindow;

      public Handler()
      {
         Initialize();
      }

      public void HandleInputCommand(TerminalEventArgs e)
      {
         // At most one whitespace character may follow the prefix, so #CS bf and #CSbf both yield
         // command BF after upper-casing.
         var regex = new Regex(@"^\#CS\s{0,1}(?<command>.*)$", RegexOptions.IgnoreCase);
         var match = regex.Match(e.TerminalEntry);
         if (match.Success)
         {
            var command = match.Groups["command"].Value.ToUpper();

            switch (command)
            {
               case "?":
                  Helper.SendTerminalOutput(string.Format("{0}{1}", Environment.NewLine,
                                                          "CS: I only know ?, BF, CON, MSG, Flow, Popup and Window"));
                  break;
               case "POPUP":
                  // Reports whichever of Never Opened, Open or Closed was last written by
                  // Initialize, StartWindow or SpWindow_Closed.
                  Helper.ShowPopup(string.Format("CS: The Window is {0}",
                                                 Environment.GetEnvironmentVariable("csWindow")), 5);
                  Helper.SendTerminalOutput(string.Empty);
                  break;
               case "WINDOW":
                  StartWindow();
                  Helper.SendTerminalOutput(string.Empty);
                  break;
               case "BF":
                  var bf = Helper.GetBookingFile();
                  if (bf == null || bf.RecordLocator == null)
                  {
                     Helper.SendTerminalOutput(string.Format("{0}{1}", Environment.NewLine,
                                                             "CS: No booking file open."));
                  }
                  else
                  {
                     Helper.SendTerminalOutput(string.Format("{0}CS: Booking file locator: {1}", Environment.NewLine,
                                                             bf.RecordLocator));
                  }
                  break;
               case "CON":
                  Helper.SendTerminalOutput(string.Format("{0}CS: CON={1}", Environment.NewLine,
                                                          Helper.GetDesktopFactory().ConnectionName));
                  break;
               case "MSG":
                  UIHelper.Instance.ShowMessageBox("CS: This is a sample Message Dialog.", MessageBoxImage.Asterisk);
                  Helper.SendTerminalOutput(string.Empty);
                  break;
               case "FLOW":
                  // FLOW renders content into the terminal and blanks the entry instead of writing
                  // terminal output.
                  UIHelper.Instance.SetTerminalContent(UIHelper.Instance.CurrentTEControl, MakeFlowDocument(), true);
                  e.TerminalEntry = string.Empty;
                  break;
               default:
                  Helper.SendTerminalOutput(string.Format("{0}{1}", Environment.NewLine,
                                             "CS: I only know ?, BF, CON, MSG, FLOW, POPUP and WINDOW"));
                                                          break;
            }
            // Entries that do not start with #CS skip this block and are left unhandled.
            e.Handled = true;
         }
      }

      internal void HandleOutputCommand(TerminalEventArgs e)
      {
      }

      private void StartWindow()
      {
         // A second WINDOW request brings the open dialog to the front instead of building another
         // one.
         if (spWindow == null)
         {
            spWindow = UIHelper.Instance.CreateNewSmartDialogWindow("SIMPLE_TEMPLATE_VIEW");
            csWindow = new RetrievePNRView { DataContext = new RetrievePNRViewModel() };
            spWindow.Content = csWindow;
            spWindow.Width = csWindow.Width;
            spWindow.Height = csWindow.Height;
            spWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            spWindow.Title = Properties.Resources.WINDOW_TITLE;

            spWindow.Closed += SpWindow_Closed;

            Environment.SetEnvironmentVariable("csWindow", "Open");

            spWindow.Show();
         }
         else
            spWindow.Activate();
      }

      void SpWindow_Closed(object sender, EventArgs e)
      {
         // Unsubscribing and clearing both fields lets the next StartWindow build a fresh dialog
         // and view model.
         spWindow.Closed -= SpWindow_Closed;
         csWindow = null;
         spWindow = null;
         Environment.SetEnvironmentVariable("csWindow", "Closed");
      }

      // Flow Document example
      private System.Windows.Documents.Paragraph MakeFlowDocument()
      {
         // The view is returned as a Paragraph, the type that SetTerminalContent receives in the
         // FLOW case; its view model supplies the content.
         return new FlowDocumentView
         {
            DataContext = new FlowDocumentViewModel()
         };
      }


      private void Initialize()
      {
         // Each new Handler resets the state string, even if a static dialog from an earlier
         // instance is still open.
         Environment.SetEnvironmentVariable("csWindow", "Never Opened");            
      }
   }
}
