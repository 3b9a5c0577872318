/*
 * Defines an event handler delegate and an EventArgs subclass that carry one message string to
 * handlers; the message is set once by the constructor and is read-only afterwards.
 */
using System;

namespace Zalbemex.DbTools.Common
{
    public delegate void TextEventHandler(object sender, TextEventArgs e);

    /// <summary>
    /// Event data carrying one text message.
    /// </summary>
    public class TextEventArgs : EventArgs
    {
        private string _message;

        public TextEventArgs(string message)
        {
            _message = message;
        }

        public string Message
        {
            get { return _message; }
        }
    }
}
