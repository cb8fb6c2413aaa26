namespace XDCCManager.Model.Files {
    /// <summary>
    /// A file that can be added as a pack: Name is its full path, Size its length in bytes.
    /// </summary>
    public class File {

        public string Name { get; set; }

        public int Size { get; set; }
    }
}
