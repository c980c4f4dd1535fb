/*
 * Runs plugin view models and helpers against the in-process host: retrieving a booking by
 * locator, building flow lines from the open booking, and reading the plugin version. The tests
 * run one after another because they share that single host session.
 */
using System.Linq;
using ConsolidatorPlugin.Common;
using ConsolidatorPlugin.ViewModels;
using Travelport.Smartpoint.Controls;
using Travelport.Smartpoint.Helpers.PNR;
using Travelport.Smartpoint.Helpers.UI;
using Xunit;

// The host stand-in keeps one session for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConsolidatorPlugin.Tests
{
   /// <summary>
   /// Commands that run through the host stand-in alone.
   /// </summary>
   public class HostTests
   {
      [Fact]
      public void WindowRetrieveCommandOpensTheTypedLocator()
      {
         // An empty locator must keep the retrieve command disabled.
         var viewModel = new RetrievePNRViewModel();
         Assert.False(viewModel.RetrieveCommand.CanExecute(null));

         viewModel.Locator = "ABC123";
         Assert.True(viewModel.RetrieveCommand.CanExecute(null));
         viewModel.RetrieveCommand.Execute(null);

         // Retrieval has to update both the helper's current booking file and the booking viewer
         // control.
         Assert.Equal("ABC123", Helper.GetBookingFile().RecordLocator);
         Assert.Equal("ABC123", PnrHelper.Instance.CurrentPnrViewerControl.BookingFile.RecordLocator);
      }

      [Fact]
      public void FlowLinesNumberTheOpenBookingsSegments()
      {
         // Displaying the booking in the terminal is what the flow view model reads; its two
         // segments come back numbered from 1, in LIS then LHR order.
         Helper.SendTerminalCommand("*ABC123");
         var items = new FlowDocumentViewModel().Items;
         Assert.Equal(new[] { "1", "2" }, items.Select(i => i.LineNumber));
         Assert.Equal(new[] { "LIS", "LHR" }, items.Select(i => i.Origin));

         var teControl = UIHelper.Instance.CurrentTEControl;
         // A fresh terminal control has no open booking, so the flow list must be empty; the
         // finally block puts the shared control back for later tests.
         UIHelper.Instance.CurrentTEControl = new TEControl();
         try
         {
            Assert.Empty(new FlowDocumentViewModel().Items);
         }
         finally
         {
            UIHelper.Instance.CurrentTEControl = teControl;
         }
      }

      [Fact]
      public void VersionShowsThreeParts()
      {
         // Passing true must give exactly three dot-separated numbers.
         Assert.Matches(@"^\d+\.\d+\.\d+$", Helper.GetDLLVersion(true));
      }
   }
}
