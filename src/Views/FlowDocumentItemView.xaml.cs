using System.Windows.Documents;

namespace ConsolidatorPlugin.Views
{
   /// <summary>
   /// One flight line of the flow document, bound to a FlowDocumentItemViewModel.
   /// </summary>
   public partial class FlowDocumentItemView : Span
   {
      public FlowDocumentItemView()
      {
         InitializeComponent();
      }
   }
}
