/*
 * Collects log text in memory and appends it to a per-parse text file in the log folder. Every Log
 * call appends to Messages. Once more than _bufferSize characters are pending and no write is
 * running, FlushContent copies the unwritten part and appends it to the file on a background task.
 * ResourceParser calls FlushContent explicitly when a parse completes, so any remainder is
 * written. The constructor deletes any earlier file with the same time-stamped name.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    class MessageLogger
    {

        private StringBuilder Messages { get; set; }
        string _logFileName;
        /// <summary>
        /// Offset in Messages up to which text has been handed to a write. Messages itself is never
        /// cleared.
        /// </summary>
        int _contentWrittenLocation;
        /// <summary>
        /// Threshold of pending characters. Example: with 1000 pending and 100 more logged, 1100
        /// exceeds 1024 and a flush starts.
        /// </summary>
        static int _bufferSize = 1024;
        bool _isWrittingContent;
        string _currentTimeStamp;

        public MessageLogger(string currentTimeStamp)
        {
            _currentTimeStamp = currentTimeStamp;
            Messages = new StringBuilder();
            _isWrittingContent = false;
            // The time stamp given by ResourceParser makes the name unique for each parser
            // instance.
            _logFileName = BaseWebProcessingTask.LogFilePath + _currentTimeStamp + "PDFConversionLog" + ".txt";
            using (WindowsIdentity.Impersonate(System.IntPtr.Zero))
            {
                if (File.Exists(_logFileName))
                {
                    File.Delete(_logFileName);
                }
            }
        }


        public void Log(StringBuilder builder)
        {
            Messages.Append(builder);

            // A call made while a write is running only buffers. The text goes out with the next
            // flush.
            if ((Messages.Length - _contentWrittenLocation) > _bufferSize && !_isWrittingContent)
            {
                FlushContent();
            }
        }

        public void Log(string value)
        {
            Messages.Append(value);

            if ((Messages.Length - _contentWrittenLocation) > _bufferSize && !_isWrittingContent)
            {

                FlushContent();

            }
        }

        /// <summary>
        /// Hands the text from _contentWrittenLocation to the current end to a background write,
        /// and moves the offset first so the same text is not handed out twice.
        /// </summary>
        public void FlushContent()
        {

            _isWrittingContent = true;

            int lastLocation = Messages.Length;

            if (lastLocation > 0)
            {
                string contentToWrite = Messages.ToString(_contentWrittenLocation, lastLocation - _contentWrittenLocation);

                _contentWrittenLocation = lastLocation;
                _isWrittingContent = true;

                // The write runs on a pool task, and the continuation clears _isWrittingContent
                // whether the write succeeded or failed.
                Task.Factory.StartNew(() =>
{
    WriteContent(contentToWrite);
}).ContinueWith((t) =>
{
    return _isWrittingContent = false;
});
            }
        }


        public void WriteContent(string contentToWrite)
        {
            if (contentToWrite.Length > 0)
            {
                // Appends under the process's own identity, not a caller being impersonated.
                using (WindowsIdentity.Impersonate(System.IntPtr.Zero))
                {
                    File.AppendAllText(_logFileName, contentToWrite);
                }
            }
        }
    }
}
