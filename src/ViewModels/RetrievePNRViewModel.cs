/*
 * Backs the retrieval dialog: Locator is the bound input, and RetrieveCommand sends it to the host
 * terminal.
 */
using Travelport.MvvmHelper;
using Travelport.MvvmHelper.ViewModels;
using Travelport.TravelData;
using ConsolidatorPlugin.Common;

namespace ConsolidatorPlugin.ViewModels
{
   public class RetrievePNRViewModel : ViewModelBase
   {
      private string locator;

      public string Locator
      {
         get { return locator; }
         set
         {
            locator = value;
            OnPropertyChanged("Locator");
         }
      }

      private RelayCommand retrieveCommand;
      public RelayCommand RetrieveCommand
      {
         get
         {
            // Created on first access; it can run only while Locator is non-empty.
            return retrieveCommand ??
                   (retrieveCommand = new RelayCommand(ExecuteRetrieveCommand,
                                                       o => !string.IsNullOrEmpty(Locator)));
         }
      }

      private void ExecuteRetrieveCommand(object parameter)
      {
         // Locator ABC123 is sent as the host entry *ABC123.
         Helper.SendTerminalCommand(string.Format("*{0}", Locator));
      }
   }
}
