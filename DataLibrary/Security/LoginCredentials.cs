/*
 * Holds one log-in's settings and reads stored ones through PCLStorageData; equality compares all
 * five values, while the hash uses server and user only.
 */
using DataLibrary.Common;
using System.Threading.Tasks;

namespace DataLibrary.Security
{
    /// <summary>
    /// The server, user and password of a log-in, stored when the user asks to remember the password.
    /// </summary>
    public class LoginCredentials
    {
        public string Server { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public bool SavePassword { get; set; }

        public bool AutoLogin { get; set; }

        public static Task<bool> Available()
        {
            return PCLStorageData.Available();
        }

        public static Task<LoginCredentials> FromStorage()
        {
            return PCLStorageData.GetLoginSettings();
        }

        public override bool Equals(object obj)
        {
            var other = obj as LoginCredentials;
            // The static object.Equals treats two null strings as equal, so unset values compare
            // without throwing.
            return other != null && Equals(other.Server, Server) && Equals(other.User, User) && Equals(other.Password, Password)
                && other.SavePassword == SavePassword && other.AutoLogin == AutoLogin;
        }

        public override int GetHashCode()
        {
            // Only server and user feed the hash, which still agrees with Equals because equal
            // credentials share both; null parts concatenate as empty, so two nulls hash the
            // string "|".
            return (Server + "|" + User).GetHashCode();
        }
    }
}
