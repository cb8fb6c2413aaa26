using System.Collections.ObjectModel;

namespace XDCCManager.Model.Actions {
    /// <summary>
    /// Actions carried out in their order, FirstAction next. PropertyChanged("FirstAction") is
    /// raised each time another action comes first, or none is left.
    /// </summary>
    public class ActionGroup : BaseModel {

        private IAction firstAction;

        public ActionGroup() {
            Actions = new ObservableCollection<IAction>();
            Actions.CollectionChanged += (sender, e) => {
                IAction first = Actions.Count > 0 ? Actions[0] : null;
                if (first != firstAction) {
                    firstAction = first;
                    OnPropertyChanged("FirstAction");
                }
            };
        }

        public ObservableCollection<IAction> Actions { get; private set; }

        public IAction FirstAction {
            get { return firstAction; }
        }
    }
}
