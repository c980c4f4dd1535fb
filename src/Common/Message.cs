namespace ConsolidatorPlugin.Common
{
   /// <summary>
   /// One message of a service reply; only its text is shown.
   /// </summary>
   public class Message
   {
      public string ErrorMessage { get; set; }
   }
}
