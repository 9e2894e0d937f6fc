/*
 * Pairs login credentials with a flag that tells whether they changed. The constructor sets both
 * values, and both stay publicly settable.
 */
using DataLibrary.Security;

namespace App.Messages {
    public class LoginRetryMessage {
        public LoginCredentials Credentials { get; set; }
        public bool CredentialsChanged { get; set; }
        public LoginRetryMessage(LoginCredentials credentials, bool changed) {
            Credentials = credentials;
            CredentialsChanged = changed;
        }
    }
}
