using System.Collections.ObjectModel;
using System.Xml.Serialization;
using XDCCManager.Attributes;
using XDCCManager.Model.Servers;

namespace XDCCManager.Model {
    /// <summary>
    /// The saved servers, and the one connected to. App saves Servers as XML to the file that
    /// StorageFile names.
    /// </summary>
    [StorageFile("Servers.xml")]
    public class ServerContext {

        public ServerContext() {
            Servers = new ObservableCollection<Server>();
        }

        public ObservableCollection<Server> Servers { get; private set; }

        [XmlIgnore]
        public Server CurrentServer { get; set; }
    }
}
