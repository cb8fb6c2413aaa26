/*
 * Fixed status strings that pack actions show: Queued when created, then Executing and Completed
 * as their commands run.
 */
namespace XDCCManager.Model.Actions {
    public static class StatusText {

        public static string Queued {
            get { return "Queued."; }
        }
        public static string Completed {
            get { return "Completed."; }
        }
        public static string Executing {
            get { return "Executing..."; }
        }
    }
}
