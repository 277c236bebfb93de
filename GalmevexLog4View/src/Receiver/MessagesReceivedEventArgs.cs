/*
 * Carries one MessageBlock; LogReceiver.AddNewMessages raises it only for a block that holds
 * messages.
 */
using System;
using Galmevex.Log4View.Message;

namespace Galmevex.Log4View.Receiver
{
    public class MessagesReceivedEventArgs : EventArgs
    {
        public MessagesReceivedEventArgs(MessageBlock messages)
        {
            Messages = messages;
        }

        public MessageBlock Messages { get; private set; }
    }
}
