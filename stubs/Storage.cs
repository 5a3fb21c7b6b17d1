// Stand-in for Microsoft.Xna.Framework.Storage, the XNA 4 save-game API that MonoGame does not
// ship. It holds only the members LevelUI calls. A container is a real folder in the user's data
// folder (Environment.SpecialFolder.LocalApplicationData, so $XDG_DATA_HOME or ~/.local/share on
// Linux): SavedGames/<container name>/. Every Begin call completes at once, on the caller's thread.
// One container is open at a time: opening another before the first is disposed throws.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private StorageDevice()
        {
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return Complete(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SavedGames", displayName);
            return Complete(new StorageContainer(folder), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Value;
        }

        private static IAsyncResult Complete(object value, AsyncCallback callback, object state)
        {
            var result = new CompletedResult(value, state);
            if (callback != null)
                callback(result);
            return result;
        }

        private sealed class CompletedResult : IAsyncResult
        {
            public CompletedResult(object value, object state)
            {
                Value = value;
                AsyncState = state;
            }

            public object Value { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private static bool anyOpen;
        private readonly string folder;

        internal StorageContainer(string folder)
        {
            if (anyOpen)
                throw new InvalidOperationException("Another storage container is still open.");
            this.folder = folder;
            Directory.CreateDirectory(folder);
            anyOpen = true;
        }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(Path.Combine(folder, file), fileMode);
        }

        public void Dispose()
        {
            anyOpen = false;
        }
    }
}
