/*
 * Base class for change notification that can take a property name as a string or as a lambda. The
 * lambda form lets the compiler check the name.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Plugin_ASLEquationOfMotion
{
    class PropertyChangedBase : INotifyPropertyChanged
    {
        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            var eh = this.PropertyChanged;
            if (eh != null)
            {
                eh(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// For example, NotifyPropertyChanged(() =&gt; Flow) resolves to "Flow" and raises the
        /// event with that name.
        /// </summary>
        protected virtual void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            var propName = GetPropertyName(property);
            NotifyPropertyChanged(propName);
        }

        public static String GetPropertyName<T>(Expression<Func<T>> property)
        {
            // The direct cast throws InvalidCastException when the body is not a member access,
            // such as () => 5. A field access passes the cast but then fails the PropertyInfo test
            // below.
            var memberExpression = (MemberExpression)property.Body;

            if (!(memberExpression.Member is PropertyInfo propertyInfo))
            {
                throw new ArgumentException("The lambda expression 'property' should point to a valid Property");
            }

            return propertyInfo.Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
