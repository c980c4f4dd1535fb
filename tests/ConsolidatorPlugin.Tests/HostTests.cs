using ConsolidatorPlugin.Common;
using ConsolidatorPlugin.ViewModels;
using Travelport.Smartpoint.Helpers.PNR;
using Xunit;

// The host stand-in keeps one session for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConsolidatorPlugin.Tests
{
   /// <summary>
   /// Jobs that run through the host stand-in alone.
   /// </summary>
   public class HostTests
   {
      [Fact]
      public void WindowRetrieveCommandOpensTheTypedLocator()
      {
         var viewModel = new RetrievePNRViewModel();
         Assert.False(viewModel.RetrieveCommand.CanExecute(null));

         viewModel.Locator = "ABC123";
         Assert.True(viewModel.RetrieveCommand.CanExecute(null));
         viewModel.RetrieveCommand.Execute(null);

         Assert.Equal("ABC123", Helper.GetBookingFile().RecordLocator);
         Assert.Equal("ABC123", PnrHelper.Instance.CurrentPnrViewerControl.BookingFile.RecordLocator);
      }
   }
}
