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
}
