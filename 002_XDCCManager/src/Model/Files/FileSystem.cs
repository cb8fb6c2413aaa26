using XDCCManager.Attributes;
using XDCCManager.Globalization;
using XDCCManager.Model.Files;
using IFile = System.IO.File;
using IDirectory = System.IO.Directory;

namespace XDCCManager.Model.Files {
    /// <summary>
    /// Declares no members or state.
    /// </summary>
    public class FileSystem {

    }
}
