/*
 * Login reply with a status, a token and a Messages list that starts empty rather than null.
 */
using System.Collections.Generic;
using ConsolidatorPlugin.Common;

namespace ConsolidatorPlugin
{
  public class Login
  {
    public Login()
    {
      Messages = new List<Message>();
    }
    public Helper.StatusType Status { get; set; }
    public IList<Message> Messages { get; set; }
    public string Token { get; set; }
  }
}
