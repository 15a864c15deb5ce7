// Stand-in for PCLStorage, which the NuGet registry here does not serve: real folders and files under
// the local app-data folder (Environment.SpecialFolder.LocalApplicationData).
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>
    /// Works on real directories under the local app-data folder. Unlike PCLStorage, these enums
    /// lack GenerateUniqueName, FailIfExists and FileAccess.Read.
    /// </summary>
    public enum CreationCollisionOption
    {
        ReplaceExisting,
        OpenIfExists
    }

    public enum FileAccess
    {
        ReadAndWrite
    }

    public interface IFolder
    {
        string Path { get; }
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
    }

    public interface IFile
    {
        Task<Stream> OpenAsync(FileAccess fileAccess);
    }

    public class FileSystem
    {
        public static FileSystem Current { get; } = new FileSystem();

        public IFolder LocalStorage => new LocalFolder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create));
    }

    class LocalFolder : IFolder
    {
        public LocalFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new LocalFolder(path));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found: " + path, path);
            }
            return Task.FromResult<IFile>(new LocalFile(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            File.Open(path, option == CreationCollisionOption.ReplaceExisting ? FileMode.Create : FileMode.OpenOrCreate).Dispose();
            return Task.FromResult<IFile>(new LocalFile(path));
        }
    }

    class LocalFile : IFile
    {
        private readonly string path;

        public LocalFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The fileAccess argument is ignored and the file always opens read-write, whereas
        /// PCLStorage opens it read-only for FileAccess.Read.
        /// </summary>
        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            return Task.FromResult<Stream>(File.Open(path, FileMode.Open, System.IO.FileAccess.ReadWrite));
        }
    }
}
