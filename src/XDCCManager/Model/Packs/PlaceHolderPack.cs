/*
 * Stands in for a pack by reading through to Source. Each IPack getter returns the Source's value,
 * or a fixed default when Source is null, and every IPack setter throws NotSupportedException.
 * Source's property change events are raised again here under the same names, so bindings to this
 * object refresh when the source pack changes.
 */
using System;
using System.ComponentModel;

namespace XDCCManager.Model.Packs {
    public class PlaceHolderPack : BaseModel, IPack, INavigable {

        private IPack source;

        public string Description {
            get { return this.Source != null ? this.Source.Description : null; }
            set { throw new NotSupportedException(); }
        }

        public int Gets {
            // When there is no source, -1 marks an unknown count or size, while Number falls back
            // to 0.
            get { return this.Source != null ? this.Source.Gets : -1; }
            set { throw new NotSupportedException(); }
        }

        public string Note {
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

        public IPack Source {
            get { return this.source; }
            set {
                if (this.source != value) {
                    // The old source is unhooked before the swap, so a replaced pack stops raising
                    // change events here.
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
