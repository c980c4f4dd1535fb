// Stand-in for the Smartpoint host's terminal and windows (see Host.cs): terminal output goes to
// the console, a paragraph as its runs, link texts and button captions in order; message boxes
// and dialog windows are plain WPF ones.
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Controls;
using Travelport.TravelData;
using Travelport.TravelData.Factory;

namespace Travelport.Smartpoint
{
   /// <summary>
   /// A clickable run in the terminal.
   /// </summary>
   public class SmartRunHyperlink : Run
   {
   }
}

namespace Travelport.Smartpoint.Controls
{
   /// <summary>
   /// One terminal window and its host connection.
   /// </summary>
   public class TEControl
   {
      public TEControl()
      {
         Connection = new TEConnection();
      }

      public TEConnection Connection { get; private set; }
      public string Gds { get; set; }
   }

   public class TEConnection
   {
      public TEConnection()
      {
         HostUserSettings = new HostUserSettings();
         CommunicationFactory = new GalileoDesktopFactory();
      }

      public HostUserSettings HostUserSettings { get; private set; }
      public object CommunicationFactory { get; private set; }
   }

   /// <summary>
   /// A paragraph of terminal content.
   /// </summary>
   public class SmartParagraph : Paragraph
   {
   }
}

namespace Travelport.Smartpoint.Helpers.UI
{
   public interface ISmartDialogWindow
   {
      object Content { get; set; }
      double Width { get; set; }
      double Height { get; set; }
      WindowStartupLocation WindowStartupLocation { get; set; }
      string Title { get; set; }
      event EventHandler Closed;
      void Show();
      bool Activate();
   }

   public class UIHelper
   {
      public static readonly UIHelper Instance = new UIHelper();

      public UIHelper()
      {
         CurrentTEControl = new TEControl();
      }

      public TEControl CurrentTEControl { get; set; }

      public void AddMessageInTerminal(string message, TEControl teControl, bool addSOM = true)
      {
         Console.WriteLine(message);
      }

      public void ShowPopup(string message, int seconds)
      {
         Console.WriteLine(message);
      }

      public void ShowMessageBox(string message, MessageBoxImage image)
      {
         MessageBox.Show(message, "Smartpoint", MessageBoxButton.OK, image);
      }

      public void SetTerminalContent(TEControl teControl, Paragraph paragraph, bool forceNew)
      {
         Console.WriteLine(Text(paragraph.Inlines));
      }

      public ISmartDialogWindow CreateNewSmartDialogWindow(string template)
      {
         return new SmartDialogWindow();
      }

      private static string Text(InlineCollection inlines)
      {
         var text = new StringBuilder();
         foreach (var inline in inlines)
         {
            if (inline is Run run)
               text.Append(run.Text);
            else if (inline is Span span)
               text.Append(Text(span.Inlines));
            else if (inline is LineBreak)
               text.AppendLine();
            else if (inline is InlineUIContainer container)
               text.AppendFormat("[{0}] ", (container.Child as ContentControl)?.Content);
         }
         return text.ToString();
      }
   }

   public class SmartDialogWindow : Window, ISmartDialogWindow
   {
   }
}

namespace Travelport.Smartpoint.Helpers.PNR
{
   public class PnrHelper
   {
      public static readonly PnrHelper Instance = new PnrHelper();

      public PnrHelper()
      {
         CurrentPnrViewerControl = new PnrViewerControl();
      }

      public PnrViewerControl CurrentPnrViewerControl { get; private set; }
   }

   /// <summary>
   /// With no booking open, its booking file has an empty record locator.
   /// </summary>
   public class PnrViewerControl
   {
      public PnrViewerControl()
      {
         BookingFile = new BookingFile { RecordLocator = string.Empty };
      }

      public BookingFile BookingFile { get; set; }
   }
}
