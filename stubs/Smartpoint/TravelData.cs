// Stand-in for the Smartpoint host's travel data (see Host.cs): booking files are read from
// stubs/bookings.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Travelport.TravelData
{
   public class BookingFile
   {
      public string RecordLocator { get; set; }
      public List<AirSegment> AirSegments { get; set; }

      /// <summary>
      /// The booking file with that locator, or null when there is none.
      /// </summary>
      internal static BookingFile Open(string locator)
      {
         string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bookings.json");
         return JsonConvert.DeserializeObject<List<BookingFile>>(File.ReadAllText(path))
                           .FirstOrDefault(b => string.Equals(b.RecordLocator, locator, StringComparison.OrdinalIgnoreCase));
      }

      /// <summary>
      /// The locator and one line per air segment, as the host displays them.
      /// </summary>
      public override string ToString()
      {
         var text = new StringBuilder(RecordLocator);
         foreach (var segment in AirSegments)
            text.AppendFormat("{0}{1} {2} {3} {4} {5} {6} {7}", Environment.NewLine, segment.CarrierCode, segment.FlightNumber,
                              segment.ClassOfService, segment.Origin, segment.Destination, segment.DepartureTime, segment.ArrivalTime);
         return text.ToString();
      }
   }

   public class AirSegment
   {
      public string CarrierCode { get; set; }
      public string FlightNumber { get; set; }
      public string Origin { get; set; }
      public string Destination { get; set; }
      public string DepartureTime { get; set; }
      public string ArrivalTime { get; set; }
      public string ClassOfService { get; set; }
   }
}

namespace Travelport.TravelData.Factory
{
   /// <summary>
   /// The connection's factory; it holds the booking file the host last opened.
   /// </summary>
   public class GalileoDesktopFactory
   {
      internal BookingFile CurrentBookingFile;

      public string ConnectionName { get; set; }

      public BookingFile RetrieveCurrentBookingFile()
      {
         return CurrentBookingFile;
      }
   }
}
