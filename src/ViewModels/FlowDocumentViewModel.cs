using System.Collections.Generic;
using Travelport.MvvmHelper.ViewModels;
using ConsolidatorPlugin.Common;

namespace ConsolidatorPlugin.ViewModels
{
   /// <summary>
   /// Backs the flow document: one item per air segment of the open booking file, numbered from
   /// 1, and none when no booking file is open.
   /// </summary>
   public class FlowDocumentViewModel : ViewModelBase
   {
      public FlowDocumentViewModel()
      {
         Items = new List<FlowDocumentItemViewModel>();
         var bookingFile = Helper.GetBookingFile();
         if (bookingFile == null)
            return;

         foreach (var segment in bookingFile.AirSegments)
         {
            Items.Add(new FlowDocumentItemViewModel
            {
               LineNumber = (Items.Count + 1).ToString(),
               CarrierCode = segment.CarrierCode,
               FlightNumber = segment.FlightNumber,
               Origin = segment.Origin,
               Destination = segment.Destination,
               StartTime = segment.DepartureTime,
               EndTime = segment.ArrivalTime,
               AvailableClassOfService = segment.ClassOfService
            });
         }
      }

      public List<FlowDocumentItemViewModel> Items { get; private set; }
   }
}
