using XDCCManager.Model.Actions;
using XDCCManager.Model.Files;
using XDCCManager.Model.Packs;

namespace XDCCManager.Model {
    /// <summary>
    /// The edits of the served list; each returns the action that carries it out at the bot, or
    /// null when there is nothing to do.
    /// </summary>
    public interface IPackList {

        IAction AddFile(File source);

        IAction MovePack(IPack pack, MoveDirection direction, int offset = 1);

        IAction DeletePack(IPack pack);

        IAction EditPack(IPack pack, EditedPack data);
    }

    public enum MoveDirection {
        Up,
        Down
    }
}
