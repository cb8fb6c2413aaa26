using System.Collections.ObjectModel;
using XDCCManager.Attributes;
using XDCCManager.Model.Actions;

namespace XDCCManager.Model {
    /// <summary>
    /// The actions queued for the bot, in groups. Pack actions share one group, because their
    /// order decides the bot's numbering.
    /// </summary>
    public class ActionQueueContext {

        private ActionGroup packActions = new ActionGroup();

        public ActionQueueContext() {
            Actions = new ObservableCollection<ActionGroup>();
        }

        public ObservableCollection<ActionGroup> Actions { get; private set; }

        /// <summary>
        /// Inserts the action at the place its ActionOrderAttribute gives. The group joins Actions
        /// before its first action, so listeners of the group see that action come first. A null
        /// action, as MovePack and DeletePack give at an end of the list or for a deleted pack,
        /// adds nothing.
        /// </summary>
        public void AddAction(IAction action) {
            if (action == null) return;

            if (!Actions.Contains(packActions)) {
                Actions.Add(packActions);
            }
            packActions.Actions.Insert(ActionOrderAttribute.ComputeInsertIndex(packActions, action), action);
        }
    }
}
