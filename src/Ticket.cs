/*
 * Groups a passenger name, plating carrier and ticket number for one ticket.
 */
namespace ConsolidatorPlugin
{
   internal class Ticket
   {
      public string PassengerName  { get; set; }
      public string PlatingCarrier { get; set; }
      public string TicketNumber   { get; set; }
   }
}
