/*
 * Presents a sorted list of packs as a view in which moves, deletions, edits and added files are
 * recorded without the shown code changing that list. Each source pack gets a placeholder node in
 * a source chain and a view node in a separate view chain; enumeration and CopyTo follow the view
 * chain, and a dictionary maps each pack to its placeholder. Add, Remove and Reset events from the
 * source list are replayed onto both chains. MovePack, DeletePack, EditPack and AddFile relink
 * nodes, raise the matching collection event and return an action describing the change. Indexes
 * are found by walking Before links, so finding one takes time linear in the position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using XDCCManager.Model.Actions;
using XDCCManager.Model.Files;
using XDCCManager.Model.Packs;

namespace XDCCManager.Model
{
    /// <summary>
    /// Outside code changes the view only through the IPackList methods, since the ICollection
    /// mutators throw.
    /// </summary>
    public class ActionViewObservableCollection :
        ICollection<IPack>,
        INotifyPropertyChanged,
        INotifyCollectionChanged,
        IPackList
    {
        /// <summary>
        /// sourceEntryPoint heads the placeholder chain, which also holds slots for added files;
        /// destinationEntryPoint heads the view chain; newEntryPoint heads the chain of NewPack
        /// nodes made by AddFile. Each is null while its chain is empty.
        /// </summary>
        private INavigable sourceEntryPoint, destinationEntryPoint, newEntryPoint;
        /// <summary>
        /// Maps each source pack to its placeholder; Dictionary.Add throws on a duplicate key, so a
        /// pack already mapped can't be inserted a second time.
        /// </summary>
        private IDictionary<Pack, IPack> sourceMapping;
        private SortedObservableCollection<Pack> source;
        private int count;
        /// <summary>
        /// Builds both chains in source order by passing the previous-node references through
        /// InsertPackAt, then keeps following the source's change events.
        /// </summary>
        internal ActionViewObservableCollection(SortedObservableCollection<Pack> source)
        {
            this.source = source;
            this.sourceMapping = new Dictionary<Pack, IPack>();

            INavigable previousSource = null;
            INavigable previousDestination = null;

            for (int i = 0; i < source.Count; i++)
            {
                Pack pack = source[i];
                InsertPackAt(ref previousSource, ref previousDestination, pack);
            }

            source.CollectionChanged += new NotifyCollectionChangedEventHandler(source_CollectionChanged);
        }

        /// <summary>
        /// Creates the placeholder and view node for one pack and splices each after the given
        /// previous node of its chain, ahead of whatever followed it. With a null previous node the
        /// new node is left with no Before, and it becomes the head only if the chain's entry point
        /// is null, which is why Add clears the entry points before inserting at position 0. The
        /// references then advance to the new nodes, so successive calls build consecutive runs.
        /// </summary>
        private void InsertPackAt(ref INavigable previousSource, ref INavigable previousDestination, Pack element)
        {
            INavigable slot = new PlaceHolderPack() { Source = element };
            // Destination links placeholder to view node and Source links back; Remove follows
            // Destination forward from the slot.
            INavigable destination = (INavigable)(slot.Destination = new MovedPack() { Source = slot });

            slot.Before = previousSource;
            if (previousSource != null)
            {
                if (previousSource.After != null)
                {
                    slot.After = previousSource.After;
                    slot.After.Before = slot;
                }

                previousSource.After = slot;
            }

            destination.Before = previousDestination;
            if (previousDestination != null)
            {
                if (previousDestination.After != null)
                {
                    destination.After = previousDestination.After;
                    destination.After.Before = destination;
                }

                previousDestination.After = destination;
            }

            if (sourceEntryPoint == null) sourceEntryPoint = slot;
            if (destinationEntryPoint == null) destinationEntryPoint = destination;

            sourceMapping.Add(element, slot);

            previousSource = slot;
            previousDestination = destination;
        }

        private void source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add and Remove are followed, and Reset, a cleared source, drops what is left of the
            // chains, such as added files; Replace and Move leave the view unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    Add(e.NewItems, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    Remove(e.OldItems, e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    sourceEntryPoint = destinationEntryPoint = newEntryPoint = null;
                    sourceMapping.Clear();
                    Count = 0;
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    break;
            }
        }

        /// <summary>
        /// For each mapped removed pack, unlinks and clears every node along the Destination links
        /// from its slot and drops its mapping, so the pack may be added again. It then removes the
        /// last node on that path, the one in the view, and raises one Remove per pack. Unmapped
        /// packs are skipped.
        /// </summary>
        private void Remove(IList items, int start)
        {
            // View nodes are gathered first, and their Remove events are raised only once every
            // placeholder path has been unlinked.
            List<IPack> destinationPacks = new List<IPack>();

            foreach (Pack removedPack in items.OfType<Pack>())
            {
                if (sourceMapping.ContainsKey(removedPack))
                {
                    var placeHolderPack = (INavigable)sourceMapping[removedPack];
                    while (placeHolderPack != null && placeHolderPack.Destination != null)
                    {
                        // Only the head of the source chain moves the entry point. Clearing links
                        // is harmless for nodes further along the path whose links are already
                        // null, such as a view node that DeletePack has replaced.
                        if (placeHolderPack is PlaceHolderPack && placeHolderPack.Before == null)
                        {
                            sourceEntryPoint = placeHolderPack.After;
                        }

                        if (placeHolderPack.Before != null)
                        {
                            placeHolderPack.Before.After = placeHolderPack.After;
                        }

                        if (placeHolderPack.After != null)
                        {
                            placeHolderPack.After.Before = placeHolderPack.Before;
                        }

                        placeHolderPack.Before = null;
                        placeHolderPack.After = null;

                        IPack movedPack = placeHolderPack.Destination;

                        placeHolderPack.Destination = null;
                        placeHolderPack.Source = null;

                        // For example, slot → EditedPack → MovedPack ends on the MovedPack, and
                        // after a delete slot → MovedPack → DeletedPack ends on the DeletedPack.
                        placeHolderPack = (INavigable)movedPack;
                    }

                    destinationPacks.Add(placeHolderPack);
                    sourceMapping.Remove(removedPack);
                }
            }

            if (destinationPacks.Count > 0)
            {
                foreach (IPack pack in destinationPacks)
                {
                    INavigable destinationPack = (INavigable)pack;
                    // The index is read before unlinking, so each event carries the node's
                    // position once earlier removals in this batch are done.
                    int index = getIndex(destinationPack);
                    if (destinationPack.Before != null)
                    {
                        destinationPack.Before.After = destinationPack.After;
                    }
                    else
                    {
                        destinationEntryPoint = destinationPack.After;
                    }

                    if (destinationPack.After != null)
                    {
                        destinationPack.After.Before = destinationPack.Before;
                    }

                    destinationPack.Before = null;
                    destinationPack.After = null;

                    destinationPack.Destination = null;
                    destinationPack.Source = null;

                    Count--;
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, pack, index));
                }
            }
        }

        /// <summary>
        /// Inserts the packs of a source Add event so the first one lands at position start in both
        /// chains; items that aren't a Pack are skipped.
        /// </summary>
        private void Add(IList items, int start)
        {
            INavigable previousSource = null;
            INavigable previousDestination = null;

            int count = 0;
            INavigable stopSource = sourceEntryPoint, stopDestination = destinationEntryPoint;
            // Leaves the previous references on the node at position start − 1: with start 3 the
            // walk stops on the third node with count 3. If the chain is shorter, count ends at
            // its length and the packs go at the end.
            if (start > 0 && sourceEntryPoint != null)
            {
                while (stopSource != null)
                {
                    previousSource = stopSource;
                    previousDestination = stopDestination;
                    count++;
                    if (count >= start) break;
                    stopSource = stopSource.After;
                    stopDestination = stopDestination.After;
                }
            }

            stopSource = sourceEntryPoint;
            stopDestination = destinationEntryPoint;

            // Inserting at the front: with the entry points cleared, InsertPackAt makes the first
            // new node the head, and the old chain, kept in stopSource and stopDestination, is
            // reattached after the last new node below.
            if (count == 0)
            {
                sourceEntryPoint = null;
                destinationEntryPoint = null;
            }

            IList<INavigable> movedPacks = new List<INavigable>(items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                Pack pack = items[i] as Pack;
                if (pack != null)
                {
                    InsertPackAt(ref previousSource, ref previousDestination, pack);
                    movedPacks.Add(previousDestination);
                }
            }

            if (count == 0 && stopSource != null)
            {
                if (previousSource != null)
                {
                    previousSource.After = stopSource;
                    stopSource.Before = previousSource;

                    previousDestination.After = stopDestination;
                    stopDestination.Before = previousDestination;
                }
                else
                {
                    // No Pack was inserted, so the old heads are restored.
                    sourceEntryPoint = stopSource;
                    destinationEntryPoint = stopDestination;
                }
            }

            if (movedPacks.Count > 0)
            {
                // count is the view position of the first inserted node, so one event covers the
                // whole run.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (IList)movedPacks, count));
            }

            Count += movedPacks.Count;
        }

        public int Count
        {
            get
            {
                return count;
            }
            // PropertyChanged is raised only when the value actually changes.
            private set
            {
                if (count != value)
                {
                    count = value;
                    OnPropertyChanged("Count");
                }
            }
        }

        /// <summary>
        /// Add, Clear, Contains and Remove all throw InvalidOperationException, and IsReadOnly
        /// reports true.
        /// </summary>
        public void Add(IPack item)
        {
            throw new InvalidOperationException();
        }

        public void Clear()
        {
            throw new InvalidOperationException();
        }

        public bool Contains(IPack item)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Copies view nodes in view order from arrayIndex, stopping silently when the array is
        /// full instead of throwing.
        /// </summary>
        public void CopyTo(IPack[] array, int arrayIndex)
        {
            for (INavigable element = destinationEntryPoint; element != null && arrayIndex < array.Length; element = element.After)
            {
                array[arrayIndex++] = element;
            }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool Remove(IPack item)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Walks the view chain lazily with no snapshot, so relinking during enumeration changes
        /// what is yielded next.
        /// </summary>
        public IEnumerator<IPack> GetEnumerator()
        {
            if (destinationEntryPoint != null)
            {
                INavigable start = destinationEntryPoint;
                do
                {
                    yield return start;
                    start = start.After;
                }
                while (start != null);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        private void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            if (CollectionChanged != null) CollectionChanged(this, args);
        }

        /// <summary>
        /// Wraps the file in a NewPack named and sized from it, a placeholder and a view node, each
        /// appended to the tail of its own chain. The Add event uses Count before the increment as
        /// its index, the end of the view. Returns a CreateAction for the NewPack.
        /// </summary>
        public IAction AddFile(File source)
        {
            NewPack addPack = new NewPack()
            {
                Description = source.Name,
                Size = source.Size
            };

            PlaceHolderPack slot = new PlaceHolderPack()
            {
                Source = addPack
            };

            MovedPack destination = new MovedPack()
            {
                Source = slot
            };

            AppendPack(addPack, ref newEntryPoint);
            AppendPack(slot, ref sourceEntryPoint);
            AppendPack(destination, ref destinationEntryPoint);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, destination, Count));

            Count += 1;

            return new CreateAction(addPack);
        }

        /// <summary>
        /// Walks to the tail on every call, so appending is linear; on an empty chain the caller's
        /// head is set through the ref.
        /// </summary>
        private void AppendPack(INavigable addedPack, ref INavigable start)
        {
            INavigable destination = null;
            for (INavigable element = start; element != null; element = element.After)
            {
                destination = element;
            }

            if (destination == null)
            {
                start = addedPack;
            }
            else
            {
                destination.After = addedPack;
                addedPack.Before = destination;
            }
        }

        /// <summary>
        /// A negative offset throws; zero relinks nothing but still returns a MoveAction; other
        /// offsets go to MoveUp or MoveDown.
        /// </summary>
        public IAction MovePack(IPack pack, MoveDirection direction, int offset = 1)
        {
            if (offset < 0) throw new ArgumentOutOfRangeException("offset", "Offset must be a positive integer.");
            if (offset == 0) return new MoveAction(pack);

            if (direction == MoveDirection.Up)
            {
                return MoveUp(pack, offset);
            }
            else
            {
                return MoveDown(pack, offset);
            }
        }

        /// <summary>
        /// Moves the view node offset places toward the front and returns null if it is already
        /// first. With A B C D, moving D up 2 walks back to B, and D is put before B, giving A D B
        /// C, with a Move event from index 3 to 1. An offset of 5 runs past the head, so D becomes
        /// first.
        /// </summary>
        private IAction MoveUp(IPack pack, int offset)
        {
            INavigable element = (INavigable)pack;
            int index = getIndex(element);

            if (element == destinationEntryPoint) return null;

            INavigable previousElement = element;
            while (previousElement != null && offset > 0)
            {
                offset--;
                previousElement = previousElement.Before;
            }

            // element.Before is not null here because the head was turned away above.
            element.Before.After = element.After;
            if (element.After != null)
            {
                element.After.Before = element.Before;
            }

            if (previousElement == null || previousElement == destinationEntryPoint)
            {
                element.Before = null;
                element.After = destinationEntryPoint;
                destinationEntryPoint.Before = element;

                destinationEntryPoint = element;
            }
            else
            {
                element.Before = previousElement.Before;
                element.After = previousElement;
                element.Before.After = element;

                previousElement.Before = element;
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, pack, getIndex(element), index));

            // A DeletedPack is still moved and the event raised, but no action is returned for it.
            if (pack is DeletedPack) return null; //Can't move deleted packs...
            return new MoveAction(pack);
        }

        /// <summary>
        /// With A B C D, moving A down 1 stops on B; A is unlinked, so B becomes the head, and A
        /// goes after B, giving B A C D. If the walk runs off the end, the tail in previousElement
        /// is used, so moving B down 5 gives A C D B. Returns null if the node is already last.
        /// </summary>
        private IAction MoveDown(IPack pack, int offset)
        {
            INavigable element = (INavigable)pack;
            int index = getIndex(element);

            if (element.After == null) return null;

            INavigable previousElement = null;
            INavigable startElement = element;
            while (startElement != null && offset > 0)
            {
                offset--;
                previousElement = startElement;
                startElement = startElement.After;
            }

            element.After.Before = element.Before;

            if (element.Before != null)
            {
                element.Before.After = element.After;
            }
            else
            {
                destinationEntryPoint = element.After;
            }


            if (startElement == null) startElement = previousElement;

            element.Before = startElement;
            element.After = startElement.After;

            if (element.After != null)
            {
                element.After.Before = element;
            }

            startElement.After = element;

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, pack, getIndex(element), index));

            if (pack is DeletedPack) return null; //Can't move deleted packs...
            return new MoveAction(pack);
        }

        /// <summary>
        /// Puts a new DeletedPack into the view chain in place of the node, taking its links.
        /// Setting the old node's Destination lets Remove follow the path from the placeholder on
        /// to the DeletedPack. Count is unchanged and a Replace event is raised at the same index;
        /// a pack that is already deleted gets null.
        /// </summary>
        public IAction DeletePack(IPack pack)
        {
            if (pack is DeletedPack) return null; //Already deleted... Can't do anything.. 

            INavigable removedPack = (INavigable)pack;
            DeletedPack destination = new DeletedPack()
            {
                Before = removedPack.Before,
                After = removedPack.After,
                Source = pack
            };

            removedPack.Destination = destination;

            removedPack.Before = null;
            removedPack.After = null;

            if (destination.Before != null)
            {
                destination.Before.After = destination;
            }
            else
            {
                destinationEntryPoint = destination;
            }

            if (destination.After != null)
            {
                destination.After.Before = destination;
            }


            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, destination, removedPack, getIndex(destination)));

            return new DeleteAction(destination);
        }

        /// <summary>
        /// The first edit puts an EditedPack between the view node and its former Source on both
        /// the Source and Destination links. Later edits find it as the view node's Source and
        /// reuse it, so each edit overwrites Description and Note on the same object. No collection
        /// event is raised; deleted packs get null.
        /// </summary>
        public IAction EditPack(IPack pack, EditedPack data)
        {
            if (pack is DeletedPack) return null;

            INavigable editedPack = (INavigable)pack;
            EditedPack placeHolder = editedPack.Source as EditedPack;
            if (placeHolder == null)
            {
                placeHolder = new EditedPack() { Source = editedPack.Source };
                ((INavigable)placeHolder.Source).Destination = placeHolder;

                editedPack.Source = placeHolder;
                placeHolder.Destination = pack;
            }

            placeHolder.Description = data.Description;
            placeHolder.Note = data.Note;

            return new EditAction(placeHolder);
        }

        /// <summary>
        /// Counts Before links back to the head, so a node with no Before gives 0, even one no
        /// longer linked.
        /// </summary>
        private int getIndex(INavigable element)
        {
            int i = 0;
            while (element.Before != null)
            {
                i++;
                element = element.Before;
            }
            return i;
        }
    }
}
