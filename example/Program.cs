// Plays the Smartpoint host's part for the plugin and no more: sets the host stand-in's session,
// loads the plugin and calls Execute(), raises OnSmartpointReady, then hands each line typed on
// standard input to the host stand-in as a typed entry, on a WPF dispatcher so that the login
// form, the dialog window and the message box work. Terminal output reaches the console through
// the host stand-in.
using System;
using System.Threading;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using Travelport.Smartpoint.Helpers.Core;
using Travelport.Smartpoint.Helpers.UI;
using Travelport.TravelData.Factory;

namespace ConsolidatorPlugin.Example
{
   public static class Program
   {
      /// <summary>
      /// Arguments, all optional: PCC, sign-on identifier, GDS and connection name.
      /// </summary>
      [STAThread]
      public static void Main(string[] args)
      {
         var teControl = UIHelper.Instance.CurrentTEControl;
         teControl.Connection.HostUserSettings.CurrentPcc = Argument(args, 0, "7TX1");
         teControl.Connection.HostUserSettings.CurrentSession.ActiveArea.SignOnIdentifier = Argument(args, 1, "ZZAG");
         teControl.Gds = Argument(args, 2, "1G");
         ((GalileoDesktopFactory)teControl.Connection.CommunicationFactory).ConnectionName = Argument(args, 3, "Galileo");

         // Lets the WinForms login form take Enter and Tab on the WPF dispatcher.
         WindowsFormsHost.EnableWindowsFormsInterop();
         new Plugin().Execute();
         CoreHelper.Instance.RaiseSmartpointReady();

         var dispatcher = Dispatcher.CurrentDispatcher;
         new Thread(() =>
         {
            string entry;
            while ((entry = Console.ReadLine()) != null)
            {
               try
               {
                  dispatcher.Invoke(() => CoreHelper.Instance.SendHostCommand(entry, teControl, true));
               }
               catch (Exception ex)
               {
                  Console.WriteLine(ex.Message);
               }
            }
            dispatcher.InvokeShutdown();
         }) { IsBackground = true }.Start();
         Dispatcher.Run();
      }

      private static string Argument(string[] args, int index, string fallback)
      {
         return args.Length > index ? args[index] : fallback;
      }
   }
}
