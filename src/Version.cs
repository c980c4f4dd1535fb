/*
 * Version-check reply with a status, messages, download and help links, and flags for the minimum
 * and latest version checks; Messages starts as an empty list. Inside this namespace the name
 * hides System.Version.
 */
using System.Collections.Generic;
using ConsolidatorPlugin.Common;

namespace ConsolidatorPlugin
{
   public class Version
   {
      public Version()
      {
         Messages = new List<Message>();
      }
      public Helper.StatusType  status { get; set; }
      public IList<Message>     Messages { get; set; }
      public string             download_link { get; set; }
      public string             help_link { get; set; }
      public bool               min_version_ok { get; set; }
      public bool               last_version_ok { get; set; }
   }
}
