using System.Windows.Controls;

namespace ConsolidatorPlugin.Views
{
   /// <summary>
   /// The retrieve window's content: a locator box and a button that retrieves it.
   /// </summary>
   public partial class RetrievePNRView : UserControl
   {
      public RetrievePNRView()
      {
         InitializeComponent();
      }
   }
}
