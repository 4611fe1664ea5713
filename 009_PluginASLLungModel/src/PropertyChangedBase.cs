/*
 * Base class that raises PropertyChanged either by name or from a lambda such as () => Count,
 * whose property name is read out of the expression tree.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Plugin_ASLLungModel
{
    internal class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // Copying the event to a local first means a subscriber that removes itself between
            // the null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            string propertyName = GetPropertyName(property);
            NotifyPropertyChanged(propertyName);
        }

        public static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            // A lambda whose body is not a member access, e.g. () => x + 1, fails this cast with
            // InvalidCastException. A field access yields a null PropertyInfo and the
            // ArgumentException below.
            PropertyInfo propertyInfo = ((MemberExpression)property.Body).Member as PropertyInfo;
            if (propertyInfo == null)
            {
                throw new ArgumentException("The lambda expression 'property' should point to a valid Property");
            }
            return propertyInfo.Name;
        }
    }
}
