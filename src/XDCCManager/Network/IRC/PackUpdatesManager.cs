using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using XDCCManager.Attributes;
using XDCCManager.Model;
using XDCCManager.Model.Actions;
using XDCCManager.Model.Packs;

namespace XDCCManager.Network.IRC {
    /// <summary>
    /// Loads the bot's offered-file list into packList over the chat connection, carries out the
    /// queued pack actions as admin commands, and removes queued pack actions when the connection
    /// closes. The reply to the list command is read by a small state machine.
    /// </summary>
    public sealed class PackUpdatesManager {

        /// <summary>
        /// Idle moves to CommandSent once XDL is sent, then to Started on the start line and to
        /// Reading on the first pack line. Ended follows on the end line, and Idle returns on the
        /// next line that is not an end line.
        /// </summary>
        private enum LoadingState : byte {
            Idle,
            CommandSent,
            Started,
            Reading,
            Ended
        }

        private ObservableCollection<ActionGroup> actionQueue;

        private SortedObservableCollection<Pack> packList;

        private Queue<Tuple<ActionGroup, IPackAction>> queuedActions;

        private LoadingState state;

        /// <summary>
        /// The number of the last pack line read, whose pack a following note line belongs to.
        /// </summary>
        private int lastNumber;

        /// <summary>
        /// True only for UpdatePackList requests, in which case existing entries are overwritten
        /// instead of appended.
        /// </summary>
        private bool update;

        public PackUpdatesManager(ObservableCollection<ActionGroup> actionQueue, SortedObservableCollection<Pack> packList) {
            this.actionQueue = actionQueue;
            this.packList = packList;

            state = LoadingState.Idle;

            actionQueue.CollectionChanged += actionQueue_CollectionChanged;
            queuedActions = new Queue<Tuple<ActionGroup, IPackAction>>();
            // A new connection clears and reloads the list; a closed one ends a listing in
            // progress and drops pending pack actions and then the list.
            ChatConnection.Instance.ConnectionReady += () => {
                ClearPackList();
                LoadPackList();
            };
            ChatConnection.Instance.ConnectionClosed += () => {
                state = LoadingState.Idle;
                ClearUpdates();
                ClearPackList();
            };

            ChatConnection.Instance.MessageReceived += Chat_MessageReceived;

            state = LoadingState.Idle;

            // Same as LoadPackList, but sets update so that pack lines overwrite existing entries.
            UpdatePackListHandler = () => {
                // Ignored while a listing is in progress, so two requests never read the same
                // reply.
                if (state != LoadingState.Idle)
                    return;

                update = true;

                ChatConnection.Instance.SendMessage("XDL" + '\n');

                state = LoadingState.CommandSent;
            };

            // Already connected, so load now instead of waiting for the next ConnectionReady.
            if (ChatConnection.Instance.Connected) {
                LoadPackList();
            }
        }

        /// <summary>
        /// Removed groups are unsubscribed so that they stop feeding queuedActions.
        /// </summary>
        private void actionQueue_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    foreach(ActionGroup actionGroup in e.NewItems) {
                        actionGroup.PropertyChanged += ActionGroup_PropertyChanged;
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (ActionGroup actionGroup in e.OldItems) {
                        actionGroup.PropertyChanged -= ActionGroup_PropertyChanged;
                    }
                    break;
            }
        }

        /// <summary>
        /// Records the group and its new first action whenever that first action becomes a pack
        /// action.
        /// </summary>
        private void ActionGroup_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "FirstAction" && (sender as ActionGroup).FirstAction is IPackAction) {
                lock (queuedActions) {
                    queuedActions.Enqueue(new Tuple<ActionGroup, IPackAction>(sender as ActionGroup, (sender as ActionGroup).FirstAction as IPackAction));
                }
                ExecuteQueuedAction();
            }
        }

        /// <summary>
        /// Sends the next queued pack action to the bot as its admin commands, marks it completed
        /// and takes it out of its group, so that the group's next action is queued in turn. Once
        /// no pack action is left, the list is reloaded.
        /// </summary>
        private void ExecuteQueuedAction() {
            Tuple<ActionGroup, IPackAction> queued;
            lock (queuedActions) {
                if (queuedActions.Count == 0)
                    return;
                queued = queuedActions.Dequeue();
            }

            IPackAction action = queued.Item2;
            action.Status = StatusText.Executing;
            foreach (string command in GetCommands(action)) {
                ChatConnection.Instance.SendMessage(command + '\n');
            }
            action.Status = StatusText.Completed;
            action.Progress = 100;

            Application.Current.Dispatcher.BeginInvoke((Action)(() => {
                queued.Item1.Actions.Remove(action);
                // Reloaded as a new chat does, so the view holds the bot's packs in its order.
                if (!actionQueue.Any(group => group.Actions.OfType<IPackAction>().Any())) {
                    ClearPackList();
                    LoadPackList();
                }
            }));
        }

        /// <summary>
        /// The bot's admin commands for an action, n being the pack's number at the bot: ADD path,
        /// CHDESC n description and CHNOTE n note, RENUMBER n position (the place the view shows,
        /// from 1), REMOVE n.
        /// </summary>
        private static IEnumerable<string> GetCommands(IPackAction action) {
            IPack pack = action.Change;
            if (action is CreateAction) {
                yield return "ADD " + pack.Description;
            }
            else if (action is EditAction) {
                yield return "CHDESC " + pack.Number + " " + pack.Description;
                yield return "CHNOTE " + pack.Number + " " + pack.Note;
            }
            else if (action is MoveAction) {
                int position = 1;
                for (INavigable before = ((INavigable)pack).Before; before != null; before = before.Before) {
                    ++position;
                }
                yield return "RENUMBER " + pack.Number + " " + position;
            }
            else if (action is DeleteAction) {
                // The deleted pack's own number is its Source's; its IPack.Number is the one before it.
                yield return "REMOVE " + ((DeletedPack)pack).Source.Number;
            }
        }

        internal void LoadPackList() {
            if (state != LoadingState.Idle)
                return;

            update = false;

            ChatConnection.Instance.SendMessage("XDL" + '\n');

            state = LoadingState.CommandSent;
        }

        private void Chat_MessageReceived(object sender, LineEventArgs e) {
            // Formatting codes are stripped first, so bold or colored replies still match the
            // patterns.
            string text = IRCEngine.MessageConverter.RemoveFormatChars(e.Line);

            switch (state) {
                case LoadingState.CommandSent:
                    if (ChatMessages.ResponseOfferedFilesStart.IsMatch(text))
                        state = LoadingState.Started;
                    break;

                case LoadingState.Started:
                case LoadingState.Reading:
                    Match match;
                    if ((match = ChatMessages.ResponseOfferedFilesPack.Match(text)).Success) {
                        // The first pack line moves Started to Reading; the end line ends both,
                        // as a bot with no packs sends no pack line.
                        state = LoadingState.Reading;
                        lastNumber = int.Parse(match.Groups["number"].Value);

                        bool add = true;
                        // In update mode, a pack the list already holds is updated in place. The
                        // bot numbers packs from 1, so with 5 packs, number 3 updates packList[2],
                        // number 5 updates packList[4] and number 6 appends a new pack.
                        if (update && packList.Count >= lastNumber) {
                            add = false;
                            // Changes to packList are posted to the application dispatcher rather
                            // than applied on the thread that handles the line.
                            Application.Current.Dispatcher.BeginInvoke((Action)(() => {
                                Pack pack = packList[int.Parse(match.Groups["number"].Value) - 1];
                                pack.Description = match.Groups["name"].Value;
                                pack.Gets = int.Parse(match.Groups["gets"].Value);
                                pack.Size = parseSize(match.Groups["size"].Value);
                            }));
                        }

                        if (add) {
                            Pack pack = new Pack {
                                Number = int.Parse(match.Groups["number"].Value),
                                Description = match.Groups["name"].Value,
                                Gets = int.Parse(match.Groups["gets"].Value),
                                Size = parseSize(match.Groups["size"].Value)
                            };

                            Application.Current.Dispatcher.BeginInvoke((Action)(() => {
                                packList.Add(pack);
                            }));
                        }

                    }
                    else if (state == LoadingState.Reading && (match = ChatMessages.ResponseOfferedFilesNote.Match(text)).Success) {
                        // The pack above was posted first, so it stands at its place in packList.
                        string note = match.Groups["note"].Value;
                        int index = lastNumber - 1;
                        Application.Current.Dispatcher.BeginInvoke((Action)(() => {
                            packList[index].Note = note;
                        }));
                    }
                    else if (ChatMessages.ResponseOfferedFilesEnd.IsMatch(text)) {
                        state = LoadingState.Ended;
                    }
                    break;

                case LoadingState.Ended:
                    // Stays Ended through repeated end lines; the first other line returns to Idle
                    // and is itself not parsed.
                    if (!ChatMessages.ResponseOfferedFilesEnd.IsMatch(text)) {
                        state = LoadingState.Idle;
                    }
                    break;
            }
        }

        /// <summary>
        /// Converts a size with an optional K, M or G suffix to an int using powers of 1024. For
        /// example, "1.5M" becomes 1.5 × 1048576 = 1572864. An empty string gives 0, and sizes past
        /// int.MaxValue read as int.MaxValue.
        /// </summary>
        private int parseSize(string sizeValue) {
            if (sizeValue.Length == 0)
                return 0;

            int factor = 1;
            switch (sizeValue[sizeValue.Length - 1]) {
                // Each case falls through, so G shifts three times (2^30), M twice (2^20) and K
                // once (2^10).
                case 'G':
                    factor <<= 10;
                    goto case 'M';
                case 'M':
                    factor <<= 10;
                    goto case 'K';
                case 'K':
                    factor <<= 10;
                    break;
            }

            // The suffix is removed only when it was recognized; any other trailing letter stays
            // and makes double.Parse throw FormatException.
            if (factor != 1) {
                sizeValue = sizeValue.Substring(0, sizeValue.Length - 1);
            }

            double value = double.Parse(sizeValue, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
            value *= factor;
            // Math.Round rounds halves to even, so 2.5 becomes 2.
            return (int)Math.Min(Math.Round(value), int.MaxValue);
        }

        /// <summary>
        /// Removes only IPackAction entries and leaves other actions in place; ToArray snapshots
        /// keep removal from disturbing the enumeration.
        /// </summary>
        internal void ClearUpdates() {
            Application.Current.Dispatcher.BeginInvoke((Action)(() => {
                foreach (ActionGroup actions in actionQueue.ToArray()) {
                    foreach (IPackAction action in actions.Actions.ToArray().OfType<IPackAction>()) {
                        actions.Actions.Remove(action);
                    }
                }
            }));
        }

        internal void ClearPackList() {
            Application.Current.Dispatcher.BeginInvoke((Action)(() => {
                packList.Clear();
            }));
        }

        /// <summary>
        /// Set by the constructor, so UpdatePackList uses the most recently constructed manager;
        /// calling it before any manager exists throws NullReferenceException.
        /// </summary>
        private static Action UpdatePackListHandler;
        public static void UpdatePackList() {
            UpdatePackListHandler();
        }
    }
}
