/*
 * Supplies INotifyPropertyChanged raising by property name or by a property lambda. The lambda
 * form reads the name from the expression tree and then reuses the string form, so both raise the
 * same event.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Plugin_ASLSessionControl
{
    internal class PropertyChangedBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        protected virtual void NotifyPropertyChanged<T>(Expression<System.Func<T>> property)
        {
            var propertyName = GetPropertyName<T>(property);
            NotifyPropertyChanged(propertyName);
        }
        public static string GetPropertyName<T>(Expression<System.Func<T>> property)
        {
            // For () => Count the body is a member access whose member is a property, giving
            // "Count". A field access throws ArgumentException, and a body that is not a member
            // access fails the cast with InvalidCastException.
            var lambda = (LambdaExpression)property;
            MemberExpression memberExpression = (MemberExpression)lambda.Body;

            var propertyInfo = memberExpression.Member as PropertyInfo;

            if (propertyInfo == null)
            {
                throw new System.ArgumentException("The lambda expression 'property' should point to a valid Property");
            }

            return propertyInfo.Name;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged Members
    }
}
