/*
 * Edits the server list held in the ServerContext resource named ServerContextDataSource. Add and
 * Remove change its Servers collection directly, Connect hands the selected Server to subscribers,
 * and Close only raises its event. Remove and Connect read the selection from the list box named
 * servers, and Add sets it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using XDCCManager.EventHandlers;
using XDCCManager.Model;
using XDCCManager.Model.Servers;

namespace XDCCManager.Popups
{
    /// <summary>
    /// Lists the servers of ServerContextDataSource and edits the selected one. App saves the list.
    /// </summary>
    public partial class ServerEditor : UserControl
    {
        public event EventHandler<ServerEventArgs> Connect;
        public event EventHandler Close;

        public ServerEditor()
        {
            InitializeComponent();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // The new entry gets a placeholder name and is selected at once, so it becomes the
            // current item of the list.
            Server server = new Server() { Name = "New server" };
            (this.FindResource("ServerContextDataSource") as ServerContext).Servers.Add(server);
            servers.SelectedItem = server;
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            Server server = servers.SelectedItem as Server;
            // Nothing is removed while no server is selected, because the as cast then gives null.
            if (server != null)
                (this.FindResource("ServerContextDataSource") as ServerContext).Servers.Remove(server);
        }

        /// <summary>
        /// Raises Connect with the selected server; nothing happens while none is selected.
        /// </summary>
        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            Server server = servers.SelectedItem as Server;
            if (server != null && Connect != null)
                Connect(this, new ServerEventArgs(server));
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (Close != null)
                Close(this, EventArgs.Empty);
        }
    }
}
