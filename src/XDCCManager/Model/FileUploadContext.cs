/*
 * An empty type that holds no state and has a constructor that does nothing.
 */
namespace XDCCManager.Model {
    public class FileUploadContext {

        public FileUploadContext() {
        }
    }
}
