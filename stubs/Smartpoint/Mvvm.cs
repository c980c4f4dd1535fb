// Stand-in for the Smartpoint host's MVVM helpers (see Host.cs).
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Travelport.MvvmHelper.ViewModels
{
   public class ViewModelBase : INotifyPropertyChanged
   {
      public event PropertyChangedEventHandler PropertyChanged;

      protected void OnPropertyChanged(string propertyName)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
   }
}

namespace Travelport.MvvmHelper
{
   /// <summary>
   /// A command of two delegates; WPF asks it again whenever the CommandManager suggests.
   /// </summary>
   public class RelayCommand : ICommand
   {
      private readonly Action<object> execute;
      private readonly Predicate<object> canExecute;

      public RelayCommand(Action<object> execute, Predicate<object> canExecute)
      {
         this.execute = execute;
         this.canExecute = canExecute;
      }

      public event EventHandler CanExecuteChanged
      {
         add { CommandManager.RequerySuggested += value; }
         remove { CommandManager.RequerySuggested -= value; }
      }

      public bool CanExecute(object parameter)
      {
         return canExecute(parameter);
      }

      public void Execute(object parameter)
      {
         execute(parameter);
      }
   }
}
