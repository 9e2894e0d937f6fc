/*
 * Persists a single LoginCredentials object as JSON in Credentials.dat inside RoamingFolder of the
 * app's local storage. It also caches the last successfully read value in a static property, which
 * Loaded reports on. Available checks that the folder and file exist without throwing, and
 * GetLoginSettings reads the file and caches the result. SaveLoginSettings writes the file and
 * leaves the cache as it is.
 */
using DataLibrary.Security;
using PCLStorage;
using System;
using System.Threading.Tasks;

namespace DataLibrary.Common
{
    public class PCLStorageData
    {
        private const string subFolderName = "RoamingFolder";
        private const string fileName = "Credentials.dat";

        private static LoginCredentials Credentials { get; set; }

        public static bool Loaded
        {
            get { return Credentials != null; }
        }

        /// <summary>
        /// Returns false when the folder or file is missing or when any storage call throws.
        /// </summary>
        public static async Task<bool> Available()
        {
            IFolder rootFolder = FileSystem.Current.LocalStorage;
            try
            {
                ExistenceCheckResult folderExist = await rootFolder.CheckExistsAsync(subFolderName);
                if (folderExist == ExistenceCheckResult.FolderExists)
                {
                    IFolder subfolder = await rootFolder.GetFolderAsync(subFolderName);
                    ExistenceCheckResult fileExist = await subfolder.CheckExistsAsync(fileName);
                    return fileExist.Equals(ExistenceCheckResult.FileExists);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        public static async Task<LoginCredentials> GetLoginSettings()
        {
            IFolder rootFolder = FileSystem.Current.LocalStorage;
            // These lookups sit outside the try, so a missing folder or file surfaces as an
            // exception; call Available first.
            IFolder subfolder = await rootFolder.GetFolderAsync(subFolderName);
            IFile file = await subfolder.GetFileAsync(fileName);
            try
            {
                string json = await file.ReadAllTextAsync();
                // On a read or parse error the catch returns null and the earlier cached value
                // stays; JSON text "null" sets the cache to null, so Loaded becomes false.
                return Credentials = await StorageData.DeserializeFromString<LoginCredentials>(json);
            }
            catch(Exception)
            {
                return null;
            }
        }

        public static async Task SaveLoginSettings(LoginCredentials credentials)
        {
            IFolder rootFolder = FileSystem.Current.LocalStorage;
            IFolder subfolder = await rootFolder.CreateFolderAsync(subFolderName, CreationCollisionOption.OpenIfExists);
            // The file is replaced before the null check, so saving null leaves an empty
            // Credentials.dat that Available still reports as present.
            IFile file = await subfolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
            if (credentials != null)
            {
                await file.WriteAllTextAsync(await StorageData.SerializeToString(credentials));
            }
        }

    }
}
