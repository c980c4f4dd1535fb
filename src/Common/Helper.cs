/*
 * Wraps Smartpoint terminal and desktop services behind static calls used across the plugin. These
 * calls read the Galileo connection and booking file, write terminal output, send host commands
 * and popups, and build clickable terminal links. The link builders share one factory that colours
 * the text green and swaps the cursor on hover.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Travelport.Smartpoint;
using Travelport.Smartpoint.Helpers.Core;
using Travelport.Smartpoint.Helpers.UI;
using Travelport.TravelData;
using Travelport.TravelData.Factory;

namespace ConsolidatorPlugin.Common
{
   public static class Helper
   {
      public enum StatusType
      {
         [EnumMember(Value = "ERROR")]
         ERROR,
         [EnumMember(Value = "WARNING")]
         WARNING,
         [EnumMember(Value = "OK")]
         OK
      }

      /// <summary>
      /// Returns null when the current connection's factory is not a GalileoDesktopFactory.
      /// </summary>
      public static GalileoDesktopFactory GetDesktopFactory()
      {
         return
             UIHelper.Instance.CurrentTEControl.Connection.CommunicationFactory as GalileoDesktopFactory;
      }

      /// <summary>
      /// Null when the factory is not Galileo; otherwise returns whatever
      /// RetrieveCurrentBookingFile gives.
      /// </summary>
      public static BookingFile GetBookingFile()
      {
         BookingFile bookingFile = null;
         var factory =
             UIHelper.Instance.CurrentTEControl.Connection.CommunicationFactory as GalileoDesktopFactory;
         if (factory != null)
         {
            bookingFile = factory.RetrieveCurrentBookingFile();
         }
         return bookingFile;
      }
      
      public static void SendTerminalOutput(string msg, bool addSOM = true)
      {
         UIHelper.Instance.AddMessageInTerminal(msg, UIHelper.Instance.CurrentTEControl, addSOM);
      }

      public static void SendTerminalCommand(string command, bool showInTE = true)
      {
         CoreHelper.Instance.SendHostCommand(command, UIHelper.Instance.CurrentTEControl, showInTE);
      }

      public static void ShowPopup(string msg, int seconds = 10)
      {
        UIHelper.Instance.ShowPopup(msg, seconds);
      }

      public static SmartRunHyperlink CreateSmartRunHyperLink(string text,
          MouseButtonEventHandler clickHandler)
      {
        var link = new SmartRunHyperlink
        {
          Text = text,
          Foreground = new SolidColorBrush(Color.FromRgb(0, 255, 0))
        };
        link.PreviewMouseLeftButtonUp += clickHandler;
        // The cursor override is process-wide, so MouseLeave has to restore the arrow.
        link.MouseEnter +=
            (s, e) => { Mouse.OverrideCursor = Cursors.Hand; };
        link.MouseLeave +=
            (s, e) => { Mouse.OverrideCursor = Cursors.Arrow; };
        return link;
      }

      public static SmartRunHyperlink CreateSmartTerminalCommand(string text,
          string command, bool showInTE = true)
      {
        // The closure captures command and showInTE, so each link sends its own command when
        // clicked.
        MouseButtonEventHandler clickHandler = (sender, e) =>
        {
          SendTerminalCommand(command, showInTE);
        };
        return CreateSmartRunHyperLink(text, clickHandler);
      }

      public static SmartRunHyperlink CreateSmartBrowserLink(string text, string url)
      {
        MouseButtonEventHandler clickHandler = (sender, e) =>
        {
          // On click, url is started through the shell with the system's default handler.
          System.Diagnostics.Process.Start(url);
        };
        return CreateSmartRunHyperLink(text, clickHandler);
      }
  
       internal static string GetDLLVersion(bool displayInTerminal = false)
       {
          string version = typeof(Plugin).Assembly.GetName().Version.ToString();

          if (!displayInTerminal)
             return version;
          else
          {
             string[] parts = version.Split('.');
             return parts[0] + "." + parts[1] + "." + parts[2];
          }
       }
   }
}
