/*
 * Keeps one shared list of LoginCredentials, loaded from and saved to a JSON file named
 * Credentials in RoamingFolder, beside the Credentials.dat that PCLStorageData uses.
 * GetCredentials returns the cached list itself, so edits to that list are what SaveLoginSettings
 * writes.
 */
using DataLibrary.Common;
using System.Collections.Generic;
using System.Threading.Tasks;
using PCLStorage;

namespace DataLibrary.Security
{
    public class LoginCredentialsStorage : Singleton<LoginCredentialsStorage>
    {
        private List<LoginCredentials> Credentials { get; set; } = null;

        public bool Loaded
        {
            get { return Credentials != null; }
        }

        public async Task<bool> LoadCredentials()
        {
            // Once a list is loaded it is never read again; a missing folder or file leaves it
            // null and returns false.
            if (!Loaded && await FileSystem.Current.LocalStorage.CheckExistsAsync("RoamingFolder") == ExistenceCheckResult.FolderExists)
            {
                IFolder folder = await FileSystem.Current.LocalStorage.GetFolderAsync("RoamingFolder");
                if (await folder.CheckExistsAsync("Credentials") != ExistenceCheckResult.FileExists)
                    return false;
                IFile file = await folder.GetFileAsync("Credentials");
                Credentials = await StorageData.DeserializeFromString<List<LoginCredentials>>(await file.ReadAllTextAsync());
            }
            return Loaded;
        }

        public List<LoginCredentials> GetCredentials()
        {
            return Credentials;
        }

        public async Task SaveLoginSettings()
        {
            IFolder folder = await FileSystem.Current.LocalStorage.CreateFolderAsync("RoamingFolder",
                CreationCollisionOption.OpenIfExists);
            IFile file = await folder.CreateFileAsync("Credentials",CreationCollisionOption.ReplaceExisting);
            // If nothing was loaded, the text "null" is written, and a later load reads it back as
            // a null list.
            await file.WriteAllTextAsync(await StorageData.SerializeToString(Credentials));
        }
    }
}
