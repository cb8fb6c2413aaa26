namespace XDCCManager.Windows
{
    using System;
    using System.Windows;
    using System.Windows.Media.Animation;
    using XDCCManager.EventHandlers;
    using XDCCManager.Model;
    using XDCCManager.Network.IRC;

    /// <summary>
    /// Interaction logic for StartupWindow.xaml
    /// </summary>
    public partial class StartupWindow : Window
    {
        #region Initialization Methods
        /// <summary>
        /// Initializes a new instance of the StartupWindow class.
        /// </summary>
        public StartupWindow()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Control Events
        /// <summary>
        /// Handles an ServerList.Close event.
        /// </summary>
        private void ServerList_Close(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handles an ServerList.Connect event.
        /// </summary>
        private void ServerList_Connect(object sender, ServerEventArgs e)
        {
            // The overlay is reset and shown before connecting, so state messages from this
            // attempt never land on a stale one.
            this.ShowProgress();
            // Connect takes no server argument, so the target must be set on the shared instance
            // first.
            ServerConnection.Instance.Server = e.Server;
            try
            {
                ServerConnection.Instance.Connect();
            }
            catch (InvalidOperationException ex)
            {
                // an incomplete server is reported like a failed attempt, so it can be completed
                MessageBox.Show(ex.Message, "Error");
                this.HideProgress();
            }
        }

        /// <summary>
        /// Handles an progress.CancelRequested event.
        /// </summary>
        private void progress_CancelRequested(object sender, EventArgs e)
        {
            ServerConnection.Instance.CancelConnect();
        }
        #endregion

        #region Connection Events
        /// <summary>
        /// Handles an Server.ConnectionReady event.
        /// </summary>
        private void Server_ConnectionReady(object sender, EventArgs e)
        {
            // wait for loading
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // hide progress animiation
                    this.HideProgress();

                    // update current server
                    var serverContext = this.FindResource("ServerContextDataSource") as ServerContext;
                    // ServerContextDataSource is not declared in this window's resources, so
                    // FindResource must reach it through ancestors or the application. It throws
                    // when none of them holds it.
                    serverContext.CurrentServer = ServerConnection.Instance.Server;

                    // show main window
                    Application.Current.MainWindow = new MainWindow();
                    // MainWindow is replaced and shown before this window closes, so the
                    // application always has an open window. Closing first could end it under a
                    // last-window or main-window shutdown mode.
                    Application.Current.MainWindow.Show();

                    // close startup window
                    this.Close();
                }));
        }

        /// <summary>
        /// Handles an ServerConnection.ConnectionFailure event.
        /// </summary>
        private void Server_ConnectionFailure(object sender, Network.IRC.ConnectionErrorEventArgs e)
        {
            // wait for loading
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // show error message
                MessageBox.Show(e.Message, "Error");

                // hide progress animiation
                this.HideProgress();
            }));
        }

        /// <summary>
        /// Handles an ServerConnection.ConnectionStateUpdate event.
        /// </summary>
        private void Server_ConnectionStateUpdate(object sender, ConnectionStateEventArgs e)
        {
            // wait for loading
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // update progress message
                    this.progress.Message = e.Message;
                }));
        }
        #endregion

        #region Progress Methods
        /// <summary>
        /// Shows and starts the progress animation.
        /// </summary>
        private void ShowProgress()
        {
            // reset progress state
            this.progress.ResetState();

            // show animation
            this.progress.Visibility = System.Windows.Visibility.Visible;
            (this.FindResource("ProgressStoryboard") as Storyboard).Begin();
        }

        /// <summary>
        /// Stops and hides the progress animation.
        /// </summary>
        private void HideProgress()
        {
            // hide animation
            (this.FindResource("ProgressStoryboard") as Storyboard).Stop();
            this.progress.Visibility = System.Windows.Visibility.Hidden;
        }
        #endregion

        #region Window Events
        /// <summary>
        /// Handles an window.Loaded event.
        /// </summary>
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // initialize event handling
            ServerConnection.Instance.ConnectionStateUpdate += new EventHandler<ConnectionStateEventArgs>(this.Server_ConnectionStateUpdate);
            // The connection singleton outlives this window. Every handler added here is removed
            // in window_Closed; otherwise the closed window stays referenced and keeps reacting to
            // connection events.
            ServerConnection.Instance.ConnectionFailure += new EventHandler<ConnectionErrorEventArgs>(this.Server_ConnectionFailure);
            ServerConnection.Instance.ConnectionReady += new EventHandler(this.Server_ConnectionReady);
        }

        /// <summary>
        /// Handles an window.Closed event.
        /// </summary>
        private void window_Closed(object sender, EventArgs e)
        {
            // dispose event handling
            ServerConnection.Instance.ConnectionStateUpdate -= new EventHandler<ConnectionStateEventArgs>(this.Server_ConnectionStateUpdate);
            // A new delegate for the same method and instance compares equal, so this removes the
            // one added in window_Loaded.
            ServerConnection.Instance.ConnectionFailure -= new EventHandler<ConnectionErrorEventArgs>(this.Server_ConnectionFailure);
            ServerConnection.Instance.ConnectionReady -= new EventHandler(this.Server_ConnectionReady);
        }
        #endregion
    }
}
