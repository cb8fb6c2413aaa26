using XDCCManager.Model.Packs;

namespace XDCCManager.Model.Actions {
    /// <summary>
    /// A queued change, with the status and progress that the action list shows.
    /// </summary>
    public interface IAction {

        string Status { get; set; }

        int Progress { get; set; }
    }

    /// <summary>
    /// An action on one pack, Change, as the view shows it.
    /// </summary>
    public interface IPackAction : IAction {

        IPack Change { get; }
    }
}
