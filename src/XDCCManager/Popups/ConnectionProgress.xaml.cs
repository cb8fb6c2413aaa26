using System;
using System.Windows;
using System.Windows.Controls;

namespace XDCCManager.Popups
{
    /// <summary>
    /// Shows the step a connection attempt has reached, with a button to cancel it.
    /// </summary>
    public partial class ConnectionProgress : UserControl
    {
        public event EventHandler CancelRequested;

        public ConnectionProgress()
        {
            InitializeComponent();
        }

        public string Message
        {
            get { return message.Text; }
            set { message.Text = value; }
        }

        /// <summary>
        /// Clears the message of an earlier attempt.
        /// </summary>
        public void ResetState()
        {
            Message = string.Empty;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (CancelRequested != null)
                CancelRequested(this, EventArgs.Empty);
        }
    }
}
