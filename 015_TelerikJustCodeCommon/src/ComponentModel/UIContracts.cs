using System;
using System.ComponentModel;
using System.Windows.Input;
using Telerik.JustCode.Settings.Options;

namespace Telerik.JustCode.ComponentModel
{
    public class NodeViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class DelegateCommand : ICommand
    {
        private readonly Action execute;

        public DelegateCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this.execute();
        }
    }
}

namespace Telerik.JustCode.UserInterface.Configuration
{
    /// <summary>The options dialog: keeps the options changed on each page until they are saved.</summary>
    public interface IConfigurationDialog
    {
        /// <summary>Writes the value into the option and tells whether the option now differs from the saved one.</summary>
        bool AddOrRemoveModifiedOption<T>(ISettingsOption<T> option, T value, bool isModified, string pageKey);

        void RegisterModifiedOption(ISettingsOption option, string pageKey);

        bool TryUnregisterModifiedOption(ISettingsOption option, string pageKey);
    }
}
