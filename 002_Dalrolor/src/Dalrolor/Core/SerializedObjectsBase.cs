/*
 * Keeps serialized bytes in a fixed-size array behind one MemoryStream, and the BinaryReader and
 * BinaryWriter share that stream's position. To write, a caller rewinds with GetWriterAt0, writes,
 * then calls SerializationComplete so persistSize records how many bytes are valid; GetReaderAt0
 * rewinds for reading. Load fills the buffer from a file and keeps its path so Save can write the
 * valid bytes back under a prefix. SaveGame and LoadSavedGame copy the same bytes into and out of
 * an outside save stream.
 */
using System.IO;
using Dalrolor.Utility;
using Dalrolor.Core.Components;
namespace Dalrolor.Core
{
    public class SerializedObjectsBase
    {   
        protected byte[] persistData;
        protected int persistSize;
        protected MemoryStream persistStream;
        protected BinaryReader reader;
        protected BinaryWriter writer;
        private string path;


        public SerializedObjectsBase(int largestSize)
        {
            // The MemoryStream wraps this array and cannot grow, so writing or loading more than
            // largestSize bytes fails rather than reallocating.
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
            // The position after writing is the byte count: writing one byte and two floats leaves
            // Position at 9, so Save and SaveGame then emit 9 bytes.
            persistSize = (int)persistStream.Position; 
        }

        /// <summary>
        /// Static scratch buffer shared by every instance for copies into persistStream.
        /// </summary>
        private static byte[] bufferWorker = new byte[1000];

        public void Load(string path)
        {
            // The path is stored before the file is opened, so a missing file or folder still
            // leaves a path for Save; persistSize keeps its previous value in that case.
            this.path = path;
            try
            {
                using (Stream fileStream = File.Open(path, FileMode.Open, FileAccess.Read))
                {
                    persistStream.Position = 0;
                    Dalrolor.Utility.Streams.CopyFromTo(bufferWorker, fileStream, persistStream, int.MaxValue);
                    persistSize = (int)persistStream.Position;
                    fileStream.Close();
                }
            }
            catch (FileNotFoundException)
            {
                // the file doesn't exist yet, but it will be saved after we are done with it
            }
            catch (DirectoryNotFoundException)
            {
                // the file doesn't exist yet, but it will be saved after we are done with it
            }
        }

        public void Save(string savePrepend)
        {
            try
            {
                using (Stream fileStream = File.Open(savePrepend + path, FileMode.Create, FileAccess.Write))
                {
                    fileStream.Write(persistData, 0, persistSize);
                    fileStream.Close();
                }
            }
            catch (FileNotFoundException)
            {
                // It may not exist
            }
            catch (DirectoryNotFoundException)
            {
                // It may not exist
            }
        }

        public void SaveGame(BinaryWriter writer)
        {
            // Writes raw bytes with no length prefix, so the same count has to reach LoadSavedGame
            // as its length argument.
            writer.BaseStream.Write(persistData, 0, persistSize);
        }

        public void LoadSavedGame(BinaryReader reader, int length)
        {
            persistStream.Position = 0;
            Dalrolor.Utility.Streams.CopyFromTo(bufferWorker, reader.BaseStream, persistStream, length);
            persistSize = (int)persistStream.Position;
        }
    }
}
