using IFile = System.IO.File;
using IDirectory = System.IO.Directory;

namespace XDCCManager.Model {
    /// <summary>
    /// Carries no state, and constructing one has no side effects.
    /// </summary>
    public class FileUploadContext {

        public FileUploadContext() {
        }
    }
}
