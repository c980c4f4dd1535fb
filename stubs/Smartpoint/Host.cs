// Stand-in for the Smartpoint host's SDK (the terminal program that loads the plugin), which
// can't be had here. A plain stand-in, not a rebuild: only the types and members the plugin
// calls. Whoever plays the host sets the session and raises OnSmartpointReady; SendHostCommand
// answers entries as the host does, from the booking files in stubs/bookings.json.
using System;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Controls;
using Travelport.Smartpoint.Helpers.PNR;
using Travelport.TravelData;
using Travelport.TravelData.Factory;

namespace Travelport.Smartpoint
{
   /// <summary>
   /// Base of a plugin: the host calls Execute once after loading it.
   /// </summary>
   public abstract class HostPlugin
   {
      public abstract void Execute();

      /// <summary>
      /// The version of the plugin's assembly.
      /// </summary>
      public string Version
      {
         get { return GetType().Assembly.GetName().Version.ToString(); }
      }
   }

   /// <summary>
   /// Metadata the host reads to register a plugin.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class)]
   public class SmartPointPluginAttribute : Attribute
   {
      public string Developer { get; set; }
      public string Company { get; set; }
      public string Description { get; set; }
      public string Build { get; set; }
   }
}

namespace Travelport.Smartpoint.Common
{
   public class TerminalEventArgs : EventArgs
   {
      public string TerminalEntry { get; set; }
      public bool Handled { get; set; }
      public TEControl TEControl { get; set; }
   }

   /// <summary>
   /// The signed-on session; its values are set by whoever plays the host, so the refreshes do
   /// nothing.
   /// </summary>
   public class HostUserSettings
   {
      public HostUserSettings()
      {
         CurrentSession = new HostSession();
      }

      public string CurrentPcc { get; set; }
      public HostSession CurrentSession { get; private set; }

      public void RefreshSessionInformation()
      {
      }

      public void RefreshCurrentPcc()
      {
      }
   }

   public class HostSession
   {
      public HostSession()
      {
         ActiveArea = new HostArea();
      }

      public HostArea ActiveArea { get; private set; }
   }

   public class HostArea
   {
      public string SignOnIdentifier { get; set; }
   }

   /// <summary>
   /// Names the view that shows a view model.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class)]
   public class ViewAttribute : Attribute
   {
      public Type ViewType { get; set; }
   }
}

namespace Travelport.Smartpoint.Helpers.Core
{
   public class CoreHelperEventArgs : EventArgs
   {
   }

   public class CoreHelper
   {
      public static readonly CoreHelper Instance = new CoreHelper();

      public CoreHelper()
      {
         TerminalCommunication = new TerminalCommunication();
      }

      public event EventHandler<CoreHelperEventArgs> OnSmartpointReady;

      public TerminalCommunication TerminalCommunication { get; private set; }

      /// <summary>
      /// Raised by whoever plays the host once the terminal is up.
      /// </summary>
      public void RaiseSmartpointReady()
      {
         OnSmartpointReady?.Invoke(this, new CoreHelperEventArgs());
      }

      /// <summary>
      /// Goes as a typed entry: OnTerminalPreSend first; unless a handler marks it Handled, the
      /// host answers (*LOCATOR opens that booking file, anything else is written back as sent)
      /// and OnTerminalPreResponse follows.
      /// </summary>
      public void SendHostCommand(string command, TEControl teControl, bool showInTE = true)
      {
         var entry = new TerminalEventArgs { TerminalEntry = command, TEControl = teControl };
         TerminalCommunication.PreSend(entry);
         if (entry.Handled)
            return;

         string answer = entry.TerminalEntry;
         var bookingFile = answer.StartsWith("*") ? BookingFile.Open(answer.Substring(1)) : null;
         if (bookingFile != null)
         {
            ((GalileoDesktopFactory)teControl.Connection.CommunicationFactory).CurrentBookingFile = bookingFile;
            PnrHelper.Instance.CurrentPnrViewerControl.BookingFile = bookingFile;
            answer = bookingFile.ToString();
         }
         Console.WriteLine(answer);
         TerminalCommunication.PreResponse(new TerminalEventArgs { TerminalEntry = answer, TEControl = teControl });
      }
   }

   public class TerminalCommunication
   {
      public event EventHandler<TerminalEventArgs> OnTerminalPreSend;
      public event EventHandler<TerminalEventArgs> OnTerminalPreResponse;

      internal void PreSend(TerminalEventArgs e)
      {
         OnTerminalPreSend?.Invoke(this, e);
      }

      internal void PreResponse(TerminalEventArgs e)
      {
         OnTerminalPreResponse?.Invoke(this, e);
      }
   }
}
