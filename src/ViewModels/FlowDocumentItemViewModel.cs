/*
 * Bindable item that holds a line number, carrier code, origin, destination, start and end times,
 * flight number and class-of-service text, all as strings. The View attribute pairs it with
 * FlowDocumentItemView. Each setter stores the value, then calls OnPropertyChanged with the
 * property's name so that bound controls refresh.
 */
using Travelport.MvvmHelper.ViewModels;
using Travelport.Smartpoint.Common;
using ConsolidatorPlugin.Views;

namespace ConsolidatorPlugin.ViewModels
{
   [View(ViewType = typeof(FlowDocumentItemView))]
   public class FlowDocumentItemViewModel : ViewModelBase
   {
      private string lineNumber;
      private string carrierCode;
      private string origin;
      private string destination;
      private string startTime;
      private string endTime;
      private string flightNumber;
      private string availableClassOfService;

      /// <summary>
      /// The name passed to OnPropertyChanged is a string literal, so renaming a property means
      /// changing its string too, or bindings stop updating. A notification fires on every set,
      /// even when the value is unchanged.
      /// </summary>
      public string LineNumber
      {
         get { return lineNumber; }
         set
         {
            lineNumber = value;
            OnPropertyChanged("LineNumber");
         }
      }

      public string CarrierCode
      {
         get { return carrierCode; }
         set
         {
            carrierCode = value;
            OnPropertyChanged("CarrierCode");
         }
      }

      public string Origin
      {
         get { return origin; }
         set
         {
            origin = value;
            OnPropertyChanged("Origin");
         }
      }

      public string Destination
      {
         get { return destination; }
         set
         {
            destination = value;
            OnPropertyChanged("Destination");
         }
      }

      public string StartTime
      {
         get { return startTime; }
         set
         {
            startTime = value;
            OnPropertyChanged("StartTime");
         }
      }

      public string EndTime
      {
         get { return endTime; }
         set
         {
            endTime = value;
            OnPropertyChanged("EndTime");
         }
      }

      public string FlightNumber
      {
         get { return flightNumber; }
         set
         {
            flightNumber = value;
            OnPropertyChanged("FlightNumber");
         }
      }

      public string AvailableClassOfService
      {
         get { return availableClassOfService; }
         set
         {
            availableClassOfService = value;
            OnPropertyChanged("AvailableClassOfService");
         }
      }
   }
}
