using System;
using System.ComponentModel;

namespace XDCCManager.Model.Packs {
    /// <summary>
    /// A pack's node in the view: it reads its values from Source, the slot it stands for, and its
    /// setters throw NotSupportedException. Without a Source, Description and Note return null,
    /// Gets and Size return -1, and Number returns 0.
    /// </summary>
    public class MovedPack : BaseModel, INavigable {

        private IPack source;

        public virtual string Description {
            get { return this.Source != null ? this.Source.Description : null; }
            set { throw new NotSupportedException(); }
        }

        public int Gets {
            get { return this.Source != null ? this.Source.Gets : -1; }
            set { throw new NotSupportedException(); }
        }

        public virtual string Note {
            get { return this.Source != null ? this.Source.Note : null; }
            set { throw new NotSupportedException(); }
        }

        public int Number {
            get { return this.Source != null ? this.Source.Number : 0; }
            set { throw new NotSupportedException(); }
        }

        public int Size {
            get { return this.Source != null ? this.Source.Size : -1; }
            set { throw new NotSupportedException(); }
        }

        public INavigable Before { get; set; }

        public INavigable After { get; set; }

        /// <summary>
        /// The source's notifications are raised again under the same names; the subscription
        /// moves when the source changes.
        /// </summary>
        public IPack Source {
            get { return this.source; }
            set {
                if (this.source != value) {
                    if (this.source != null)
                        (this.source as INotifyPropertyChanged).PropertyChanged -= Source_PropertyChanged;
                    this.source = value;
                    if (this.source != null)
                        (this.source as INotifyPropertyChanged).PropertyChanged += Source_PropertyChanged;
                }
            }
        }

        public IPack Destination { get; set; }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            this.OnPropertyChanged(e.PropertyName);
        }
    }
}
