namespace XDCCManager.Model.Packs
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Provides a model for a trashed package.
    /// </summary>
    public class DeletedPack : BaseModel, IPack, INavigable
    {
        #region Private Fields
        /// <summary>
        /// Holds the navigation pack.
        /// </summary>
        private INavigable before;

        /// <summary>
        /// Holds the source pack.
        /// </summary>
        private IPack source;
        #endregion

        #region IPack
        /// <summary>
        /// Gets or sets the description of the model.
        /// </summary>
        string IPack.Description
        {
            get
            {
                // With no source attached, text values read as null and counts read as -1; the
                // public getters below follow the same rule.
                return this.Source == null ? null : this.Source.Description;
            }

            set
            {
                // Through IPack a deleted pack is read-only, so every setter throws.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets or sets the amount of gets.
        /// </summary>
        int IPack.Gets
        {
            get
            {
                return this.Source == null ? -1 : this.Source.Gets;
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        string IPack.Note
        {
            get
            {
                return this.Source == null ? null : this.Source.Note;
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets or sets the pack number.
        /// </summary>
        int IPack.Number
        {
            get
            {
                // A deleted pack takes its number from the pack before it. In the run pack 5 ->
                // deleted -> deleted, both deleted packs report 5, and the number is 0 when
                // nothing comes before. Before must also implement IPack, or this cast yields null
                // and throws.
                return this.Before == null ? 0 : (this.Before as IPack).Number;
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets or sets the size of the pack.
        /// </summary>
        int IPack.Size
        {
            get
            {
                return this.Source == null ? -1 : this.Source.Size;
            }

            set
            {
                throw new NotSupportedException();
            }
        }
        #endregion

        #region IPack
        /// <summary>
        /// Gets the description of the model.
        /// </summary>
        public string Description
        {
            get
            {
                return this.Source == null ? null : this.Source.Description;
            }
        }

        /// <summary>
        /// Gets the amount of gets.
        /// </summary>
        public int Gets
        {
            get
            {
                return this.Source == null ? -1 : this.Source.Gets;
            }
        }

        /// <summary>
        /// Gets the note.
        /// </summary>
        public string Note
        {
            get
            {
                return this.Source == null ? null : this.Source.Note;
            }
        }

        /// <summary>
        /// Gets the pack number.
        /// </summary>
        public string Number
        {
            get
            {
                // This public Number is a display string, always "-", and is separate from the int
                // IPack.Number. Callers that use the class type see this one.
                return "-";
            }
        }

        /// <summary>
        /// Gets the size of the pack.
        /// </summary>
        public int Size
        {
            get
            {
                return this.Source == null ? -1 : this.Source.Size;
            }
        }

        /// <summary>
        /// Gets or sets the navigation before.
        /// </summary>
        public INavigable Before
        {
            get
            {
                return this.before;
            }

            set
            {
                // The old before is unsubscribed before rebinding, so each before carries one
                // handler and Number is never raised twice for one change.
                if (this.before != value)
                {
                    // Raising stays on when the old or the new before is null, so attaching or
                    // detaching a before always notifies.
                    var raise = true;

                    // remove binding from old before
                    if (this.before != null)
                    {
                        (this.before as INotifyPropertyChanged).PropertyChanged -= new PropertyChangedEventHandler(this.Before_PropertyChanged);
                    }

                    // check if binding status has changed (Pack -> [DeletedPack -> Pack]* -> DeletedPack or vice versa)
                    if (this.before != null && value != null)
                    {
                        // Swapping one before for another with the same number, for example 5 for
                        // 5, raises nothing. Both values must implement IPack here.
                        raise = (this.before as IPack).Number != (value as IPack).Number;
                    }

                    // set pack number before
                    this.before = value;

                    // bind new before
                    if (this.before != null)
                    {
                        (this.before as INotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(this.Before_PropertyChanged);
                    }

                    // check if change event must be raised
                    if (raise)
                    {
                        // This is raised only after the new before is stored and bound, so
                        // listeners reading Number see the new value. Through
                        // Before_PropertyChanged, the change also ripples down a chain of deleted
                        // packs.
                        this.OnPropertyChanged("Number");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the navigation after.
        /// </summary>
        public INavigable After { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        public IPack Source
        {
            get
            {
                return this.source;
            }

            // Every PropertyChanged from the source is re-raised under the same property name.
            set
            {
                // Reassigning the same source does nothing, so its PropertyChanged is never
                // subscribed twice.
                if (this.source != value)
                {
                    // remove binding from old source
                    if (this.source != null)
                    {
                        (this.source as INotifyPropertyChanged).PropertyChanged -= new PropertyChangedEventHandler(this.Source_PropertyChanged);
                    }

                    // set source
                    this.source = value;

                    // bind new source
                    if (this.source != null)
                    {
                        (this.source as INotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(this.Source_PropertyChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the destination.
        /// </summary>
        public IPack Destination { get; set; }
        #endregion

        #region IPack Events
        /// <summary>
        /// Handles an Source.PropertyChanged event.
        /// </summary>
        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // raise change event
            this.OnPropertyChanged(e.PropertyName);
        }
        #endregion

        #region Before Events
        /// <summary>
        /// Handles an Before.PropertyChanged event.
        /// </summary>
        private void Before_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // check if number has changed
            if (e.PropertyName == "Number")
            {
                // raise change event for number
                this.OnPropertyChanged(e.PropertyName);
            }
        }
        #endregion
    }
}
