namespace XDCCManager.Model.Packs {
    /// <summary>
    /// A pack with its own Description and Note; its other values are read from Source. EditPack
    /// puts one between a view node and its slot, and the pack editor works on one.
    /// </summary>
    public class EditedPack : MovedPack {

        private string description;
        private string note;

        public override string Description {
            get { return this.description; }
            set { this.description = value; this.OnPropertyChanged("Description"); }
        }

        public override string Note {
            get { return this.note; }
            set { this.note = value; this.OnPropertyChanged("Note"); }
        }
    }
}
