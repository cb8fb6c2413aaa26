namespace XDCCManager.Model.Packs {
    /// <summary>
    /// A node of the chains of ActionViewObservableCollection: Before and After link it within its
    /// chain, Source and Destination to the nodes of the other chains that stand for the same pack.
    /// </summary>
    public interface INavigable : IPack {

        INavigable Before { get; set; }

        INavigable After { get; set; }

        IPack Source { get; set; }

        IPack Destination { get; set; }
    }
}
