using System;
using System.IO;
using System.Linq;
using XDCCManager.Attributes;
using XDCCManager.Model.Files;

namespace XDCCManager.Model.Files {
    /// <summary>
    /// Declares no state; lists the files of the local file system.
    /// </summary>
    public class FileSystem {

        /// <summary>
        /// The files directly in a folder; an empty path or a folder that does not exist gives
        /// none. Sizes past int.MaxValue read as int.MaxValue.
        /// </summary>
        public static File[] GetFiles(string path) {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path)) return new File[0];

            return Directory.GetFiles(path).Select(name => new File() {
                Name = name,
                Size = (int)Math.Min(new FileInfo(name).Length, int.MaxValue)
            }).ToArray();
        }
    }
}
