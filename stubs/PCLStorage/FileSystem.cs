// Replacement of PCLStorage (not served by any registry): the app's local storage is a folder on disk,
// named by the VASP_STORAGE environment variable, else VASP under the user's local data folder.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum ExistenceCheckResult
    {
        NotFound,
        FileExists,
        FolderExists
    }

    public enum CreationCollisionOption
    {
        GenerateUniqueName,
        ReplaceExisting,
        FailIfExists,
        OpenIfExists
    }

    public interface IFile
    {
        string Path { get; }
    }

    public interface IFolder
    {
        string Path { get; }
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task<IFolder> GetFolderAsync(string name);
        Task<IFile> GetFileAsync(string name);
        Task<IFolder> CreateFolderAsync(string name, CreationCollisionOption option);
        Task<IFile> CreateFileAsync(string name, CreationCollisionOption option);
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DiskFileSystem();

        private class DiskFileSystem : IFileSystem
        {
            public IFolder LocalStorage
            {
                get
                {
                    var path = Environment.GetEnvironmentVariable("VASP_STORAGE")
                        ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VASP");
                    Directory.CreateDirectory(path);
                    return new DiskFolder(path);
                }
            }
        }
    }

    internal class DiskFile : IFile
    {
        public DiskFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    internal class DiskFolder : IFolder
    {
        public DiskFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            return Task.FromResult(Directory.Exists(path) ? ExistenceCheckResult.FolderExists
                : File.Exists(path) ? ExistenceCheckResult.FileExists : ExistenceCheckResult.NotFound);
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            // This throws at call time rather than inside the returned task, unlike PCLStorage's
            // async methods.
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException(path);
            return Task.FromResult<IFolder>(new DiskFolder(path));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
                throw new FileNotFoundException(path);
            return Task.FromResult<IFile>(new DiskFile(path));
        }

        public Task<IFolder> CreateFolderAsync(string name, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, name);
            // GenerateUniqueName and ReplaceExisting both reuse an existing folder here and keep
            // its contents, whereas PCLStorage makes a new numbered name or deletes and recreates
            // the folder.
            if (Directory.Exists(path) && option == CreationCollisionOption.FailIfExists)
                throw new IOException(path + " exists");
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new DiskFolder(path));
        }

        public Task<IFile> CreateFileAsync(string name, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (File.Exists(path) && option == CreationCollisionOption.FailIfExists)
                throw new IOException(path + " exists");
            // GenerateUniqueName on an existing file keeps and returns that file here, where
            // PCLStorage picks a new name instead.
            if (!File.Exists(path) || option == CreationCollisionOption.ReplaceExisting)
                File.WriteAllText(path, string.Empty);
            return Task.FromResult<IFile>(new DiskFile(path));
        }
    }

    public static class FileExtensions
    {
        public static Task<string> ReadAllTextAsync(this IFile file) => File.ReadAllTextAsync(file.Path);

        public static Task WriteAllTextAsync(this IFile file, string contents) => File.WriteAllTextAsync(file.Path, contents);
    }
}
