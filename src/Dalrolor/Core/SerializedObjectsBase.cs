/*
 * Keeps a serialized list of objects as raw bytes in a fixed-size buffer, filled either by a
 * caller writing through the shared writer or by loading a file or a saved-game stream. A write
 * pass is GetWriterAt0, the writes, then SerializationComplete to record the length; Save,
 * SaveGame and Length only see bytes up to that recorded length. Load also remembers the file path
 * that Save later writes back to.
 */
using System;
using System.IO;
using Dalrolor.Utility;
using System.Diagnostics;

namespace Dalrolor.Core
{
    /// <summary>
    /// Base functionality for list of serializable objects such as components and messages.
    /// We serialize the whole list out any time it is saved.
    /// </summary>
    public class SerializedObjectsBase
    {
        /// <summary>
        /// One scratch buffer shared by every instance for copying between streams.
        /// </summary>
        static byte[] bufferWorker = new byte[1000];

        protected byte[] persistData;
        protected MemoryStream persistStream;
        protected BinaryReader reader;
        protected BinaryWriter writer;
        protected int persistSize = 0;
        string path;

        public SerializedObjectsBase(int largestSize)
        {
            // The MemoryStream wraps this fixed array and cannot grow, so writing past largestSize
            // bytes makes the stream throw.
            persistData = new byte[largestSize];
            persistStream = new MemoryStream(persistData);
            reader = new BinaryReader(persistStream);
            writer = new BinaryWriter(persistStream);
        }

        public int Length { get { return persistSize; } }

        public BinaryWriter GetWriterAt0()
        {
            persistStream.Position = 0;
            return writer;
        }

        public BinaryReader GetReaderAt0()
        {
            persistStream.Position = 0;
            return reader;
        }

        public void SerializationComplete()
        {
            persistSize = (int)persistStream.Position;
        }

        /// <summary>
        /// A missing file or directory is ignored, leaving the previous bytes and length as they
        /// were, but the path is still kept for Save.
        /// </summary>
        public void Load(string path)
        {
            this.path = path;
            try
            {
                using (Stream stream = File.Open(path, FileMode.Open, FileAccess.Read))
                {
                    persistStream.Position = 0;
                    Streams.CopyFromTo(bufferWorker, stream, persistStream, Int32.MaxValue);
                    persistSize = (int)persistStream.Position;
                    stream.Close();
                }
            }
            catch (FileNotFoundException)
            {
            }
            catch (DirectoryNotFoundException)
            {
            }
        }

        public void Save(string savePrepend)
        {
            try
            {
                // The prepend is joined by plain string concatenation, not Path.Combine, so it
                // must carry its own separator if one is needed.
                using (Stream stream = File.Open(savePrepend + path, FileMode.Create, FileAccess.Write))
                {
                    stream.Write(persistData, 0, persistSize);
                    stream.Close();
                }
            }
            catch (FileNotFoundException e)
            {
                Debug.WriteLine("error save object list: " + e.Message);
            }
            catch (DirectoryNotFoundException)
            {
                Debug.WriteLine("Couldn't save to path because directory doesn't exist: " + path);
            }
        }

        public void SaveGame(BinaryWriter writer)
        {
            // Writes only the data bytes with no length, so the length passed to LoadSavedGame has
            // to be stored elsewhere.
            writer.BaseStream.Write(persistData, 0, persistSize);
        }

        public void LoadSavedGame(BinaryReader reader, int length)
        {
            persistStream.Position = 0;
            Streams.CopyFromTo(bufferWorker, reader.BaseStream, persistStream, length);
            persistSize = (int)persistStream.Position;
        }

    }
}
