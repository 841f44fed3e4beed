using System;
using System.Collections.Generic;
using System.IO;

namespace SourceCode.Common.KPZip
{
    /// <summary>
    /// Zip file reader/writer class
    /// </summary>
    internal class KPZipFile: IDisposable
    {
        #region Fields
        
        private List<KPZipEntry> zipEntries;
        private KPZipReader thisReader;
        private KPZipWriter thisWriter;
        private KPZipNameTransform nameTransform;
        private Stream baseStream;

        #endregion

        #region Events
        /// <summary>
        ///  Defines an event that will be raised when a file has been extracted from the zip
        /// </summary>
        public event EventHandler<KPZipFileExtractedEventArgs> FileExtracted;

        #endregion
        #region Constructors

        /// <summary>
        /// Creates a new KPZipFile instance given a stream
        /// </summary>
        /// <param name="stream">Input stream</param>
        public KPZipFile(Stream stream)
        {
            try
            {
                baseStream = stream;
                thisWriter = new KPZipWriter(baseStream, this);
                thisWriter.Method = 4;

                // An empty stream gets a super header before the reader is created, so
                // GetAllEntries finds a header instead of an empty stream.
                if (baseStream.Length == 0)
                {
                    thisWriter.WriteSuperHeader(0, thisWriter.Method);
                }

                thisReader = new KPZipReader(baseStream, this);
                zipEntries = thisReader.GetAllEntries();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Creates a new KPZipFile instance given a file name and mode
        /// </summary>
        /// <param name="fileName">File name to open</param>
        /// <param name="mode">File IO mode</param>
        public KPZipFile(string fileName, FileMode mode) : this(new FileStream(fileName, mode))
        {
            // Only the file-name constructors set a name transform. An instance built from a
            // stream has a null NameTransform until one is assigned.
            nameTransform = new KPZipNameTransform(true, Path.GetDirectoryName(fileName));
        }

        /// <summary>
        /// Creates a new KPZipFile instance given a file name
        /// </summary>
        /// <param name="fileName">File name to open</param>
        public KPZipFile(string fileName) : this(new FileStream(fileName, FileMode.Open))
        {
            nameTransform = new KPZipNameTransform(true, Path.GetDirectoryName(fileName));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Determine how to transform a zip file name to a path
        /// </summary>
        public KPZipNameTransform NameTransform
        {
            get { return nameTransform; }
            set { nameTransform = value; }
        }

        #endregion Properties

        #region Private Functions

        /// <summary>
        /// Get the offset for the compressed data (fully zero based)
        /// </summary>
        /// <param name="index">Zip file index</param>
        /// <returns>Compressed data offset</returns>
        private long GetOffset(int index)
        {
            // Returns -1 only when index exceeds Count. Extract checks its bounds first, so it
            // never passes such a value.
            if (index > zipEntries.Count)
            {
                return -1;
            }

            // Entry records sit back to back from byte 3, each taking 30 bytes plus its encoded
            // name plus its compressed data. The index here counts from one: GetOffset(1) is 3,
            // and if the first entry has 8 name bytes and 100 compressed bytes, GetOffset(2) is 3
            // + 30 + 8 + 100 = 141.
            long offset = 3;

            for (int tempIndex = 0; tempIndex < index - 1; tempIndex++)
            {
                KPZipEntry thisEntry = zipEntries[tempIndex];
                offset += 30 + thisEntry.NameLength + thisEntry.CompressedSize;
            }

            return offset;
        }

        #endregion

        /// <summary>
        /// Add a stream to the zip file given a stream and entry name
        /// </summary>
        /// <param name="name">Local entry name</param>
        /// <param name="stream">Input stream</param>
        /// <param name="fileDate">File date</param>
        public void Add(string name, Stream stream, DateTime fileDate)
        {
            KPZipEntry thisEntry = new KPZipEntry(name);
            thisEntry.DateTime = fileDate;

            // The cache changes only after the writer returns, so a failed write leaves Entries
            // unchanged. CloseHeaders comes last so that the count it writes includes the new
            // entry.
            thisWriter.Add(thisEntry, stream);
            // Update in memory cache
            zipEntries.Add(thisEntry);
            // Update final part if file at the end
            thisWriter.CloseHeaders((short)zipEntries.Count);
        }

        /// <summary>
        /// Add a file to the Zip file
        /// </summary>
        /// <param name="fileName">Name of the file to be added</param>
        /// <exception cref="IOException">File reading error</exception>
        /// <exception cref="FileNotFoundException">File not found</exception>
        public void Add(string fileName)
        {
            KPZipEntry thisEntry = new KPZipEntry(fileName);

            // Same order as the stream overload: write, cache, then close the headers with the new
            // count. The entry name is fileName exactly as passed.
            thisWriter.Add(thisEntry);
            // Update the in-memory cache
            zipEntries.Add(thisEntry);
            // Update the final part of the file at the end
            thisWriter.CloseHeaders((short)zipEntries.Count);
        }

        /// <summary>
        /// Extract a file given the index
        /// </summary>
        /// <param name="index">File index</param>
        /// <param name="path">Local path</param>
        public void Extract(int index, string path)
        {
            if (index < 0 || index >= zipEntries.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            // GetOffset counts from one, so the zero-based index is shifted by one here.
            thisReader.Extract(zipEntries[index], GetOffset(index + 1), path);
        }

        /// <summary>
        /// Extract all the files from the Zip file to disk in the specified path
        /// </summary>
        /// <param name="path">Path to extract file into</param>
        public void ExtractAll(string path)
        {
            thisReader.ExtractAll(zipEntries, path);
        }

        /// <summary>
        /// Close the file stream
        /// </summary>
        public void Close()
        {
            if (baseStream != null)
            {
                // baseStream is not nulled here, so Dispose may close it again. A second
                // Stream.Close has no effect.
                baseStream.Close();
            }
        }

        /// <summary>
        /// Get all the entries in this zip file
        /// </summary>
        public List<KPZipEntry> Entries
        {
            get { return zipEntries; }
        }

        /// <summary>
        /// Get the value of the compression method in this zip file
        /// </summary>
        /// <returns>Compression method</returns>
        public byte CompressionMethod()
        {
            return thisWriter.Method;
        }

        private void DeleteEntryFromFile(int index)
        {
            long offset = 3;

            for (int counter = 0; counter < index; counter++)
            {
                offset += 30 + zipEntries[counter].NameLength + zipEntries[counter].CompressedSize;
            }

            var entry = zipEntries[index];

            long length = 30 + entry.NameLength + entry.CompressedSize;

            baseStream.Seek(offset + length, SeekOrigin.Begin);
            long momentum = baseStream.Length - length - offset;
            byte[] buffer = new byte[momentum];
            baseStream.Read(buffer, 0, (int)momentum);
            baseStream.Seek(offset, SeekOrigin.Begin);
            baseStream.Write(buffer, 0, (int)momentum);
            baseStream.SetLength(baseStream.Length - length);
        }

        /// <summary>
        /// Remove a file from the zip file
        /// </summary>
        /// <param name="index">Zip file entry index</param>
        public void Remove(int index)
        {
            // This loop is zero-based, unlike GetOffset: it sums the records before
            // zipEntries[index]. There is no bounds check, so an index outside the list throws
            // from the list indexer.
            long offset = 3;

            for (int tempIndex = 0; tempIndex < index; tempIndex++)
            {
                offset += 30 + zipEntries[tempIndex].NameLength + zipEntries[tempIndex].CompressedSize;
            }

            // The offset and the entry both come from the cache, so the file is rewritten before
            // RemoveAt. CloseHeaders then records the reduced count.
            thisWriter.Remove(offset, zipEntries[index]);

            // Update in memory.
            zipEntries.RemoveAt(index);
            // Update end of file.
            thisWriter.CloseHeaders((short)zipEntries.Count);
        }

        #region IDisposable Members

        ~KPZipFile()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The finalizer path skips Close and Clear, because the stream and list may already
            // have been finalized. It only drops references.
            if (disposing)
            {
                // Close any open handles, this has to be called before System.GC.SuppressFinalize is called.
                Close();

                if (zipEntries != null)
                {
                    // Clear empties the same list that Entries returned, so callers still holding
                    // it see it empty.
                    zipEntries.Clear();
                }
            }

            // All members that are of a reference type are set to null.
            baseStream = null;
            // After disposal every field is null. Most further calls throw NullReferenceException,
            // Close does nothing, and Entries returns null.
            FileExtracted = null;
            thisReader = null;
            thisWriter = null;
            zipEntries = null;
            nameTransform = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        internal void RaiseFileExtractedEvent(KPZipEntry entry)
        {
            // Each raise builds a new args object for the entry. Nothing is raised when no handler
            // is attached.
            if (FileExtracted != null)
            {
                FileExtracted(this, new KPZipFileExtractedEventArgs(entry));
            }
        }
    }
}
