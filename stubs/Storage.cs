// Replacement for Microsoft.Xna.Framework.Storage (the XNA save-game store), which MonoGame does not
// carry. The device is always connected; a container is a folder under RootPath, a setting read from
// the JALVELIO_SAVE_DIR environment variable (default: ~/.local/share/JalvelioTactics).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        public static string RootPath { get; set; } = Environment.GetEnvironmentVariable("JALVELIO_SAVE_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "JalvelioTactics");

        public bool IsConnected { get { return true; } }

        static IAsyncResult Completed(object state, AsyncCallback callback)
        {
            Task<object> task = Task.FromResult(state);
            if (callback != null) callback(task);
            return task;
        }

        /// <summary>
        /// The selector finishes at once with a new device and calls the callback before returning,
        /// and the state argument is ignored; under the standard async pattern XNA follows, the
        /// caller's state comes back through the result's AsyncState.
        /// </summary>
        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Completed(new StorageDevice(), callback);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((Task<object>)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return Completed(new StorageContainer(Path.Combine(RootPath, displayName)), callback);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((Task<object>)result).Result;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        public bool FileExists(string file) { return File.Exists(Path.Combine(folder, file)); }

        public void DeleteFile(string file) { File.Delete(Path.Combine(folder, file)); }

        public Stream CreateFile(string file) { return File.Create(Path.Combine(folder, file)); }

        public Stream OpenFile(string file, FileMode mode) { return File.Open(Path.Combine(folder, file), mode); }

        public void Dispose() { }
    }
}
