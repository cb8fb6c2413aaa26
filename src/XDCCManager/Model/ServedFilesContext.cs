using XDCCManager.Model.Files;
using XDCCManager.Model.Packs;

namespace XDCCManager.Model {
    /// <summary>
    /// The bot's packs, the editable view over them, and the files of a folder that can be added
    /// as packs.
    /// </summary>
    public class ServedFilesContext : BaseModel {

        private string folderPath;

        public ServedFilesContext() {
            Packs = new SortedObservableCollection<Pack>();
            ViewPacks = new ActionViewObservableCollection(Packs);
            Files = new File[0];
        }

        public SortedObservableCollection<Pack> Packs { get; private set; }

        public IPackList ViewPacks { get; private set; }

        /// <summary>
        /// Setting the folder lists its files anew.
        /// </summary>
        public string FolderPath {
            get { return folderPath; }
            set {
                folderPath = value;
                Files = FileSystem.GetFiles(value);
                OnPropertyChanged("FolderPath");
                OnPropertyChanged("Files");
            }
        }

        public File[] Files { get; private set; }
    }
}
