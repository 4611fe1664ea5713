/*
 * Declares an event-handler delegate and a one-method interface for showing text messages.
 */
using System;

namespace Plugin_ASLMonitor
{
        public delegate void ValuesUpdatedEventHandler(object sender, EventArgs e);
    public interface IMessages
    {
        void ShowMessage(string message);
    }

}
