/*
 * Persists the server list held by the ServerContext resource as XML in isolated storage. It is
 * loaded once at startup and written at exit, and also on deactivation once more than ten minutes
 * have passed since loading. The file name comes from a StorageFileAttribute on the context's
 * type. Startup also hands the action queue and pack collections to a PackUpdatesManager; exit
 * closes any IRC connection and then empties both collections.
 */
using System;
using System.Windows;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.Serialization;
using XDCCManager.Model;
using XDCCManager.Model.Servers;
using XDCCManager.Attributes;
using System.Diagnostics;

namespace XDCCManager
{
    public partial class App : Application
    {
        /// <summary>
        /// LoadData runs first, so the server list is filled before the manager is built.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // intialize the application
            LoadData();

            // Intialize the manager
            ActionQueueContext actionctx = this.FindResource("ActionQueueContextDataSource") as ActionQueueContext;
            Model.ServedFilesContext sfctx = this.FindResource("ServedFilesContextDataSource") as Model.ServedFilesContext;
            // The manager receives the collection instances held by the two resources, not copies
            // of them.
            Network.IRC.PackUpdatesManager pum = new Network.IRC.PackUpdatesManager(actionctx.Actions, sfctx.Packs);

            // Exceptions left uncaught on any thread only break into an attached debugger here;
            // nothing is logged or recovered.
            AppDomain.CurrentDomain.UnhandledException += delegate(Object eSender, UnhandledExceptionEventArgs eArgs)
            {
                if (Debugger.IsAttached) Debugger.Break();
            };
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            SaveData();

            // Connecting and Connected are checked separately, so a pending attempt is cancelled
            // and an open session is disconnected.
            if (Network.IRC.ServerConnection.Instance.Connecting)
            {
                Network.IRC.ServerConnection.Instance.CancelConnect();
            }
            if (Network.IRC.ServerConnection.Instance.Connected)
            {
                Network.IRC.ServerConnection.Instance.Disconnect();
            }

            Model.ServedFilesContext sfctx = this.FindResource("ServedFilesContextDataSource") as Model.ServedFilesContext;
            ActionQueueContext actionctx = this.FindResource("ActionQueueContextDataSource") as ActionQueueContext;
            sfctx.Packs.Clear();
            actionctx.Actions.Clear();
        }

        #region Load/Save

        /// <summary>
        /// Tries the application-scoped store, then the assembly-scoped one, and returns null when
        /// both throw IsolatedStorageException.
        /// </summary>
        private static IsolatedStorageFile GetStorage()
        {
            try
            {
                return IsolatedStorageFile.GetUserStoreForApplication();
            }
            catch (IsolatedStorageException) { }
            try
            {
                return IsolatedStorageFile.GetUserStoreForAssembly();
            }
            catch (IsolatedStorageException) { }

            return null;
        }

        private void LoadData()
        {
            using IsolatedStorageFile storage = GetStorage();
            StorageFileAttribute sfa = null;

            ServerContext ctx = this.FindResource("ServerContextDataSource") as ServerContext;
            ctx.Servers.Clear();
            ctx.CurrentServer = null;

            // Only an attribute declared on the context's own runtime type counts, and index 0
            // requires that one exists.
            sfa = ctx.GetType().GetCustomAttributes(typeof(StorageFileAttribute), false)[0] as StorageFileAttribute;

            if (storage.FileExists(sfa.FileName))
            {
                using (Stream str = storage.OpenFile(sfa.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    ServerContext data = Unserialize<ServerContext>(str);
                    // Unserialize yields null on malformed XML, and the server list then stays
                    // empty; otherwise servers are added to the existing resource object instead
                    // of replacing it.
                    if (data != null)
                    {
                        foreach (Server s in data.Servers)
                        {
                            ctx.Servers.Add(s);
                        }
                    }
                }
            }

            lastUpdate = DateTime.Now;
        }

        private void SaveData()
        {
            using IsolatedStorageFile storage = GetStorage();
            StorageFileAttribute sfa = null;

            ServerContext ctx = this.FindResource("ServerContextDataSource") as ServerContext;
            sfa = ctx.GetType().GetCustomAttributes(typeof(StorageFileAttribute), false)[0] as StorageFileAttribute;

            // FileMode.Create truncates any earlier file, so each save replaces the whole list.
            using (Stream str = storage.OpenFile(sfa.FileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                Serialize<ServerContext>(ctx, str);
            }
        }

        #endregion

        private DateTime lastUpdate;
        private void Application_Deactivated(object sender, EventArgs e)
        {
            DateTime update = lastUpdate;
            update = update.AddMinutes(10);
            // lastUpdate is set only by LoadData: if loading happens at minute 0, deactivating at
            // minute 9 saves nothing, while deactivating at minute 11 and every later time saves.
            if (update < DateTime.Now)
            {
                SaveData();
            }
        }

        /// <summary>
        /// Only InvalidOperationException, which XmlSerializer raises for unreadable input, becomes
        /// null; other exceptions reach the caller.
        /// </summary>
        private T Unserialize<T>(Stream source, params Type[] addTypes) where T : class
        {
            XmlSerializer ser = new XmlSerializer(typeof(T), addTypes);
            try
            {
                return ser.Deserialize(source) as T;
            }
            catch (InvalidOperationException) { return null; }
        }

        private void Serialize<T>(T source, Stream destination, params Type[] addTypes) where T : class
        {
            XmlSerializer ser = new XmlSerializer(typeof(T), addTypes);
            ser.Serialize(destination, source);
        }

        /// <summary>
        /// Handled is left false, so after the debugger break the exception continues as unhandled.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached) Debugger.Break();
        }
    }
}
