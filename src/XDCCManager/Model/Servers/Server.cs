using System.Collections.ObjectModel;

namespace XDCCManager.Model.Servers {
    /// <summary>
    /// An IRC server and the XDCC bot on it: the nick to register, the bot's nick and its admin
    /// password, and the addresses to try in turn.
    /// </summary>
    public class Server : BaseModel {

        private string name;

        public Server() {
            Addresses = new ObservableCollection<ServerAddress>();
            Nick = BotName = Password = string.Empty;
        }

        /// <summary>
        /// The name the server is listed by.
        /// </summary>
        public string Name {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        public string Nick { get; set; }

        public string BotName { get; set; }

        public string Password { get; set; }

        public ObservableCollection<ServerAddress> Addresses { get; private set; }
    }

    /// <summary>
    /// A host name and port, reached with or without SSL.
    /// </summary>
    public class ServerAddress {

        public ServerAddress() {
            Port = 6667;
        }

        public string Hostname { get; set; }

        public int Port { get; set; }

        public bool Ssl { get; set; }
    }
}
