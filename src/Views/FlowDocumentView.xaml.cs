using System;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using ConsolidatorPlugin.ViewModels;
using Travelport.Smartpoint.Common;

namespace ConsolidatorPlugin.Views
{
   /// <summary>
   /// The flow document: each item of its FlowDocumentViewModel shown through the view that the
   /// item's View attribute names.
   /// </summary>
   public partial class FlowDocumentView : Paragraph
   {
      public FlowDocumentView()
      {
         InitializeComponent();
      }

      private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         Inlines.Clear();
         var viewModel = e.NewValue as FlowDocumentViewModel;
         if (viewModel == null)
            return;

         foreach (var item in viewModel.Items)
         {
            var view = (Inline)Activator.CreateInstance(item.GetType().GetCustomAttribute<ViewAttribute>().ViewType);
            view.DataContext = item;
            Inlines.Add(view);
         }
      }
   }
}
