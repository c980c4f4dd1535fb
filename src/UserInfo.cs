/*
 * Groups a username, pcc and token as plain settable string properties.
 */
namespace ConsolidatorPlugin
{
   internal class UserInfo
   {
      public string username { get; set; }
      public string pcc      { get; set; }
      public string token    { get; set; }
   }
}
