/*
 * Carries one named text entry as lowercase key and value properties.
 */
namespace ConsolidatorPlugin
{
   internal class Resource
   {
      public string key { get; set; }
      public string value { get; set; }
   }
}
