/*
 * Holds one listed pack's values. Each setter stores its value and then raises PropertyChanged
 * under the property's name, even when the value is unchanged. A MovedPack view node that has this
 * pack as its Source raises those same names again. CompareTo lets SortedObservableCollection
 * place packs by Number.
 */
using System;

namespace XDCCManager.Model.Packs {
    /// <summary>
    /// One of the bot's packs as listed; packs sort by Number.
    /// </summary>
    public class Pack : BaseModel, IPack, IComparable<Pack> {

        private string description;
        private int gets;
        private string note;
        private int number;
        private int size;

        public string Description {
            get { return this.description; }
            set { this.description = value; this.OnPropertyChanged("Description"); }
        }

        public int Gets {
            get { return this.gets; }
            set { this.gets = value; this.OnPropertyChanged("Gets"); }
        }

        public string Note {
            get { return this.note; }
            set { this.note = value; this.OnPropertyChanged("Note"); }
        }

        public int Number {
            get { return this.number; }
            set { this.number = value; this.OnPropertyChanged("Number"); }
        }

        public int Size {
            get { return this.size; }
            set { this.size = value; this.OnPropertyChanged("Size"); }
        }

        /// <summary>
        /// Packs with equal Number compare as 0, so SortedObservableCollection inserts the later
        /// one after the earlier.
        /// </summary>
        public int CompareTo(Pack other) {
            return this.Number.CompareTo(other.Number);
        }
    }
}
