/*
 * Abstract model base whose subclasses each supply their own Clone for ICloneable.
 */
using System;

namespace XDCCManager.Model.Servers {
    public abstract class UploadService : BaseModel, ICloneable {

        public abstract object Clone();
    }
}
