namespace XDCCManager.Model.Packs {
    /// <summary>
    /// A file added as a pack that the bot does not offer yet; AddFile sets its Description and
    /// Size and links it into the chain of new packs.
    /// </summary>
    public class NewPack : Pack, INavigable {

        public INavigable Before { get; set; }

        public INavigable After { get; set; }

        public IPack Source { get; set; }

        public IPack Destination { get; set; }
    }
}
