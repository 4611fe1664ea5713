/*
 * WPF helpers: a base class that raises PropertyChanged by name or from a lambda that points at a
 * property, and an ICommand that forwards Execute and CanExecute to delegates. The lambda form
 * reads the property name from the expression tree, so a renamed property stays matched with its
 * notification.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;

namespace Plugin_ASLBreathEffort
{
    class PropertyChangedBase : INotifyPropertyChanged
    {

        #region Protected Methods

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            // Raising with no subscribers does nothing.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Expression of the property.</param>
        protected virtual void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            // For example, NotifyPropertyChanged(() => Count) raises the event with the name
            // "Count".
            var propertyName = GetPropertyName(property);
            NotifyPropertyChanged(propertyName);
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the name of the property from expression.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="property">The property expression.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">The lambda expression 'property' should point to a valid Property</exception>
        public static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            // A body that is not member access, such as a method call, throws InvalidCastException
            // here, before the ArgumentException check. A field passes this cast but fails the
            // property check below.
            var expression = (MemberExpression)property.Body;
            var propertyInfo = expression.Member as PropertyInfo;

            if (propertyInfo == null)
            {
                throw new ArgumentException("The lambda expression 'property' should point to a valid Property");
            }

            return propertyInfo.Name;
        }
        #endregion

        #region Property Changed Event
        /// <summary>
        /// Raised when [property changed].
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}

namespace Plugin_ASLBreathEffort
{
    class RelayCommand : ICommand
    {
        #region Fields
        readonly Action<Object> _execute;
        readonly Predicate<Object> _canExecute;
        #endregion

        #region Constructors
        /// <summary>
        /// A null canExecute means the command can always run.
        /// </summary>
        public RelayCommand(Action<Object> execute)
            : this(execute, null)
        {
        }
        public RelayCommand(Action<Object> execute, Predicate<Object> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            this._execute = execute;
            this._canExecute = canExecute;
        }
        #endregion

        #region ICommand Members
        public Boolean CanExecute(Object parameter)
        {
            return this._canExecute == null ? true : this._canExecute(parameter);
        }
        /// <summary>
        /// Handlers go to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own,
        /// for example after input or focus changes. This class never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        public void Execute(Object parameter)
        {
            this._execute(parameter);
        }
        #endregion
    }
}
