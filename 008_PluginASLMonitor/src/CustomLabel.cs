using System;
using System.Windows.Controls;

namespace Plugin_ASLMonitor
{
    /// <summary>
    /// Label that announces each change of its Content, so VentMon can move the chart cursor to
    /// the time it shows.
    /// </summary>
    public class CustomLabel : Label
    {
        public event EventHandler ContentChanged;

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            ContentChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
