using System;
using XDCCManager.Attributes;
using XDCCManager.Model.Packs;

namespace XDCCManager.Model.Actions {
    /// <summary>
    /// Placed relative to MoveAction when inserted into a group.
    /// </summary>
    [ActionOrder(typeof(MoveAction))]
    public class EditAction : BaseModel, IPackAction {

        public IPack Change {
            get; private set;
        }

        public int Progress { get; set; }

        public string Status { get; set; }

        public EditAction(EditedPack edited) {
            Change = edited;
            Status = StatusText.Queued;
            Progress = 0;
        }
    }

    /// <summary>
    /// A null next type places a delete after every other action in its group.
    /// </summary>
    [ActionOrder(null)]
    class DeleteAction : BaseModel, IPackAction {

        public IPack Change {
            get; private set;
        }

        public int Progress { get; set; }

        public string Status { get; set; }

        public DeleteAction(IPack pack) {
            Change = pack;
            Status = StatusText.Queued;
            Progress = 0;
        }
    }

    /// <summary>
    /// Adds a file as a new pack; placed relative to EditAction when inserted into a group.
    /// </summary>
    [ActionOrder(typeof(EditAction))]
    public class CreateAction : BaseModel, IPackAction {

        public IPack Change {
            get; private set;
        }

        public int Progress { get; set; }

        public string Status { get; set; }

        public CreateAction(NewPack created) {
            Change = created;
            Status = StatusText.Queued;
            Progress = 0;
        }
    }

    /// <summary>
    /// Moves a pack to its place in the view; placed relative to DeleteAction when inserted into a
    /// group.
    /// </summary>
    [ActionOrder(typeof(DeleteAction))]
    public class MoveAction : BaseModel, IPackAction {

        public IPack Change {
            get; private set;
        }

        public int Progress { get; set; }

        public string Status { get; set; }

        public MoveAction(IPack moved) {
            Change = moved;
            Status = StatusText.Queued;
            Progress = 0;
        }
    }
}
