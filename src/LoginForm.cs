using System;
using System.Drawing;
using System.Windows.Forms;
using Travelport.Smartpoint.Controls;
using Travelport.Smartpoint.Helpers.UI;

namespace ConsolidatorPlugin
{
   /// <summary>
   /// Password window opened by TCSON. OK (or Enter) signs Username in through Plugin.Login, keeps
   /// the token in TokenGlobal, which stays "" until then, and shows the reply in the terminal.
   /// </summary>
   public class LoginForm : Form
   {
      private readonly Plugin plugin;
      private readonly Label userLabel = new Label { AutoSize = true, Location = new Point(12, 12) };
      private readonly TextBox passwordBox = new TextBox { UseSystemPasswordChar = true, Location = new Point(12, 34), Width = 260 };

      public LoginForm(string username, string pcc, TEControl controller, string version, Plugin plugin)
      {
         Username = username;
         Pcc = pcc;
         Controller = controller;
         TokenGlobal = "";
         this.plugin = plugin;

         var okButton = new Button { Text = "OK", Location = new Point(197, 64) };
         okButton.Click += OkButton_Click;
         var versionLabel = new Label { Text = "Version " + version, AutoSize = true, Location = new Point(12, 69) };
         Controls.AddRange(new Control[] { userLabel, passwordBox, okButton, versionLabel });
         AcceptButton = okButton;
         Text = "CALLANIX Consolidator";
         ClientSize = new Size(284, 99);
         FormBorderStyle = FormBorderStyle.FixedDialog;
         MaximizeBox = false;
         MinimizeBox = false;
         StartPosition = FormStartPosition.CenterScreen;
      }

      public string Username { get; set; }
      public string Pcc { get; set; }
      public TEControl Controller { get; set; }
      public string TokenGlobal { get; set; }

      /// <summary>
      /// Shows the form for Username with an empty password box that holds the focus.
      /// </summary>
      public void ShowAndFocus()
      {
         userLabel.Text = string.Format("Password for {0}:", Username);
         passwordBox.Clear();
         Show();
         Activate();
         passwordBox.Focus();
      }

      /// <summary>
      /// Closing only hides the form, so the next TCSON can show it again.
      /// </summary>
      protected override void OnFormClosing(FormClosingEventArgs e)
      {
         if (e.CloseReason == CloseReason.UserClosing)
         {
            e.Cancel = true;
            Hide();
         }
         base.OnFormClosing(e);
      }

      private void OkButton_Click(object sender, EventArgs e)
      {
         string token;
         var paragraph = plugin.Login(Username, passwordBox.Text, Pcc, out token);
         TokenGlobal = token;
         UIHelper.Instance.SetTerminalContent(Controller, paragraph, true);
      }
   }
}
