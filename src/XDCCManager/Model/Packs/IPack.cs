namespace XDCCManager.Model.Packs {
    /// <summary>
    /// The values of one of the bot's packs.
    /// </summary>
    public interface IPack {

        string Description { get; set; }

        int Gets { get; set; }

        string Note { get; set; }

        int Number { get; set; }

        int Size { get; set; }
    }
}
