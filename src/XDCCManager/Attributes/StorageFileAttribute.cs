using System;

namespace XDCCManager.Attributes {
    /// <summary>
    /// Names the file in isolated storage that a context is saved to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class StorageFileAttribute : Attribute {

        public StorageFileAttribute(string fileName) {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
