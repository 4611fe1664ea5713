// Stand-in for RelayCommand of Microsoft.TeamFoundation.MVVM: an ICommand that runs the action it
// was made with, with or without the command parameter. It can always execute.
using System;
using System.Windows.Input;

namespace Microsoft.TeamFoundation.MVVM
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action execute)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
            this.execute = parameter => execute();
        }

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
