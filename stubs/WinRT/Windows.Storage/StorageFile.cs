// Stand-in for Windows.Storage.StorageFile: a file in the app's isolated store. Path is the file's
// path inside the store (what IsolatedStorageFile takes), Name its last part.
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage
{
    public sealed class StorageFile
    {
        private StorageFile(string path)
        {
            Path = path;
            Name = global::System.IO.Path.GetFileName(path);
        }

        public string Name { get; private set; }

        public string Path { get; private set; }

        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(path))
                {
                    throw new FileNotFoundException("No such file in the store", path);
                }
            }

            return new TaskAsyncOperation<StorageFile>(Task.FromResult(new StorageFile(path)));
        }
    }
}
