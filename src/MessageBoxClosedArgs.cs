/*
 * Event data holding the DialogResult chosen when the message panel closes.
 */
using System;
using System.Windows.Forms;

namespace ZalviMex
{
    public class MessageBoxClosedArgs : EventArgs
    {
        public DialogResult dialogResult;
    }
}
