/*
 * Carries one success flag, set by the constructor and settable afterwards.
 */
namespace App.Messages {
    public class LoginResultMessage {
        public bool Succeeded { get; set; }

        public LoginResultMessage(bool succeeded) {
            Succeeded = succeeded;
        }
    }
}
