/*
 * A mutable record of one registration: the nick, user and host names, its ConnectionAttemptState,
 * and the RegistrationStep it has reached.
 */
namespace XDCCManager.Network.IRC {
    class RegistrationState {

        public string Nick { get; set; }

        public string User { get; set; }

        public string Host { get; set; }

        public RegistrationStep Step { get; set; }

        public ConnectionAttemptState State { get; set; }

        public enum RegistrationStep {
            Start,
            RegistrationSent,
            WelcomeReceived,
            MotdReceived,
            Fail
        }
    }
}
