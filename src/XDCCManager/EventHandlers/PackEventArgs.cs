using System;
using XDCCManager.Model.Packs;

namespace XDCCManager.EventHandlers {
    /// <summary>
    /// Carries the pack an event is about.
    /// </summary>
    public class PackEventArgs : EventArgs {

        public PackEventArgs(IPack pack) {
            Pack = pack;
        }

        public IPack Pack { get; private set; }
    }
}
