/*
 * Holds the sample collections that a XAML resource fills in, so designers and bindings have data
 * to show. The constructor loads that markup into this very instance, and each property then
 * returns the list the markup populated. The collection classes below derive from
 * ObservableCollection, so bound views see items added after load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;


namespace Expression.Blend.SampleData.SampleDataSource
{
    public class SampleDataSource : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check makes this a no-op when nothing has subscribed, instead of throwing on a
        /// null delegate.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Field initializers run before the constructor body, so the markup loaded there finds
        /// these collections already created and adds its items into them.
        /// </summary>
        private ServedFiles _ServedFiles = new ServedFiles();
        public ServedFiles ServedFiles
        {
            get
            {
                return this._ServedFiles;
            }
        }

        private AvailableFiles _AvailableFiles = new AvailableFiles();
        public AvailableFiles AvailableFiles
        {
            get
            {
                return this._AvailableFiles;
            }
        }

        private Servers _Servers = new Servers();
        public Servers Servers
        {
            get
            {
                return this._Servers;
            }
        }

        private LocalFiles _LocalFiles = new LocalFiles();
        public LocalFiles LocalFiles
        {
            get
            {
                return this._LocalFiles;
            }
        }

        private DistantFiles _DistantFiles = new DistantFiles();
        public DistantFiles DistantFiles
        {
            get
            {
                return this._DistantFiles;
            }
        }

        private Queue _Queue = new Queue();
        public Queue Queue
        {
            get
            {
                return this._Queue;
            }
        }

        private LocalPaths _LocalPaths = new LocalPaths();
        public LocalPaths LocalPaths
        {
            get
            {
                return this._LocalPaths;
            }
        }

        private DistantPaths _DistantPaths = new DistantPaths();
        public DistantPaths DistantPaths
        {
            get
            {
                return this._DistantPaths;
            }
        }

        private Actions _Actions = new Actions();
        public Actions Actions
        {
            get
            {
                return this._Actions;
            }
        }

        private Transfers _Transfers = new Transfers();
        public Transfers Transfers
        {
            get
            {
                return this._Transfers;
            }
        }

        public SampleDataSource()
        {
            // Any exception from locating or parsing the resource is swallowed, so construction
            // never fails; the collections keep whatever items were added before the failure,
            // possibly none.
            try
            {
                // A relative pack URI naming a XAML resource compiled into the component assembly.
                Uri resourceUri = new Uri("/XDCCManagerPrototype.Screens;component/SampleData/SampleDataSource/SampleDataSource.xaml", UriKind.Relative);
                // Loading is attempted only when a stream for the resource comes back; otherwise
                // the collections stay empty.
                if (Application.GetResourceStream(resourceUri) != null)
                {
                    // LoadComponent applies the markup to this existing object rather than
                    // building a new one, so its property setters and collection items land on
                    // these fields.
                    Application.LoadComponent(this, resourceUri);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public class ServedFiles : ObservableCollection<ServedFilesItem>
    {
    }

    public class AvailableFiles : ObservableCollection<AvailableFilesItem>
    {
    }

    public class Servers : ObservableCollection<ServersItem>
    {
    }

    /// <summary>
    /// No property of SampleDataSource returns an Addresses list.
    /// </summary>
    public class Addresses : ObservableCollection<AddressesItem>
    {
    }

    public class LocalFiles : ObservableCollection<LocalFilesItem>
    {
    }

    public class DistantFiles : ObservableCollection<DistantFilesItem>
    {
    }

    /// <summary>
    /// The non-generic name does not clash with System.Collections.Generic.Queue&lt;T&gt;, so the
    /// Queue property resolves to this class.
    /// </summary>
    public class Queue : ObservableCollection<QueueItem>
    {
    }

    public class LocalPaths : ObservableCollection<LocalPathsItem>
    {
    }

    public class DistantPaths : ObservableCollection<DistantPathsItem>
    {
    }

    public class Actions : ObservableCollection<ActionsItem>
    {
    }
}
