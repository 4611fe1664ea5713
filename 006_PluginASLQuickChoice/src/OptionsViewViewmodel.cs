/*
 * Backs the OptionsView dialog with four commands: Apply, Edit, Duplicate and Remove. Each command
 * writes its own word into the owning window through SetResult and then raises Close, which the
 * window handles by closing itself. After closing, the window's Result holds the chosen word, or
 * stays "cancel" when the window closed without any command running.
 */
using System;
using System.Windows.Input;

namespace Plugin_ASLQuickChoice
{
    internal class OptionsViewViewmodel
    {
        private OptionsView window;

        public event EventHandler Close;

        void OnClose(EventArgs e)
        {
            Close?.Invoke(this, e);
        }


        public ICommand ApplyCommand { get; internal set; }
        public ICommand EditCommand { get; internal set; }
        public ICommand DuplicateCommand { get; internal set; }
        public ICommand RemoveCommand { get; internal set; }

        public string Result => _result;

        private string _result = "cancel";

        /// <summary>
        /// The commands are created before window is assigned, which works because each lambda
        /// reads window only when the command executes, by which time the constructor has finished.
        /// </summary>
        public OptionsViewViewmodel(OptionsView MainWindow)
        {
            CreateApplyCommand();
            CreateEditCommand();
            CreateRemoveCommand();
            CreateDuplicateCommand();
            window = MainWindow;
        }

        private void CreateDuplicateCommand()
        {
            DuplicateCommand = new RelayCommand(o => DuplicateExecute());
        }

        private void CreateRemoveCommand()
        {
            RemoveCommand = new RelayCommand(o => RemoveExecute());
        }

        private void CreateApplyCommand()
        {
            ApplyCommand = new RelayCommand(o => ApplyExecute());
        }

        private void CreateEditCommand()
        {
            EditCommand = new RelayCommand(o => EditExecute());
        }

        private void EditExecute()
        {
            window.SetResult("edit");
            OnClose(EventArgs.Empty);
        }

        private void RemoveExecute()
        {
            window.SetResult("remove");
            OnClose(EventArgs.Empty);
        }

        private void DuplicateExecute()
        {            
            window.SetResult("duplicate");
            OnClose(EventArgs.Empty);
        }



        private void ApplyExecute()
        {          
            window.SetResult("apply");
            OnClose(EventArgs.Empty);
        }
    }
}
