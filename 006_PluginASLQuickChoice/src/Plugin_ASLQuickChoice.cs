/*
 * Provides the plugin entry point that the host drives through IPlugin, plus two small helpers: a
 * message sink with a dialog-based and a console-based implementation, and a base class for
 * raising PropertyChanged. The host calls Create to build the QuickChoice view, then reads Content
 * and DisplayName. SetupParameters and PrepareToClose do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LaerdalSimulatorAPI;
using PipeConnector;

using System.Xml.Serialization;
using System.Reflection;
using System.ComponentModel;
using System.Linq.Expressions;

using System.IO.Ports;
using Microsoft.Win32;
using Syncfusion.Windows.Tools.Controls;

using ASLFileHandler;
using DiseaseStateDB;
using System.Data.Entity;
using System.Timers;

namespace Plugin_ASLQuickChoice
{
    public interface IMessages { void ShowMessage(string message); }

    internal class WpfMessages : IMessages
    {
        public void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }
    }

    internal class ConsoleMessages : IMessages
    {
        public void ShowMessage(string message)
        {
            Console.WriteLine(message);
        }
    }

    public class Plugin : IPlugin
    {
        /// <summary>
        /// Stays null until Create runs, so Content returns null before that.
        /// </summary>
        QuickChoice w;
        public Plugin()
        {
        }

        public void Create()
        {
            w = new QuickChoice(true);
        }

        public void SetupParameters()
        {
        }

        public object Content
        {
            get { return w; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.DisplayName; }
        }

        public void PrepareToClose()
        {
            return;
        }
    }

    class PropertyChangedBase : INotifyPropertyChanged
    {
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means that a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            var propertyName = GetPropertyName(property);
            NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// For () =&gt; Name this returns "Name". A field access throws ArgumentException, and a
        /// body that is not a member access, such as a method call, fails the cast with
        /// InvalidCastException.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            var lambda = (LambdaExpression)property;

            MemberExpression memberExpression = (MemberExpression)lambda.Body;

            var propertyInfo = memberExpression.Member as PropertyInfo;
            if (propertyInfo == null)
            {
                throw new ArgumentException("The lambda expression 'property' should point to a valid Property");
            }

            return propertyInfo.Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
