/*
 * Hands out streams whose bytes live in named memory-mapped files, which are cut into page-sized
 * slots; each stream is written once and then read forward. The controller keeps every file it
 * creates, plus a concurrent stack of free (file, offset) slots. Each stream from
 * GetWriteableStream takes slots as it grows, keeps only its current page mapped as a view, and
 * unmaps the previous page when it moves on. CompleteWrite makes a stream read-only, rewinds it
 * and queues it on the controller, where a consumer dequeues it; as it is read, pages behind the
 * current one go back to the free stack.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.SmartObjects.Runtime
{
    sealed class DoubleBufferController : IDisposable
    {
        const long MB = 1048576;
        /// <summary>
        /// The first two placeholders are filled once per controller with the process id and a
        /// controller counter. The doubled braces survive that first format as a {0} placeholder,
        /// which AcquireFreeStream fills with a per-file counter; for example, process 4120,
        /// controller 1 and file 3 give a name ending in -4120-1-3.tmp.
        /// </summary>
        const string NameFormat = "CALRELIO-SMO-{0}-{1}-{{0}}.tmp";
        static readonly long Pid = Process.GetCurrentProcess().Id;
        static readonly long PageSize = Environment.SystemPageSize;
        /// <summary>
        /// Each file holds a whole number of pages just over 1 MiB: with 4096-byte pages, 1048576 /
        /// 4096 = 256, plus one gives 257 pages, or 1052672 bytes.
        /// </summary>
        static readonly long FileSize = (1048576 / PageSize + 1) * PageSize;

        /// <summary>
        /// Shared by every controller in the process, so each controller gets a distinct name
        /// prefix.
        /// </summary>
        static long _counter;

        readonly string _nameFormat;
        /// <summary>
        /// Every file ever created, so Dispose can reach them whether or not their slots are free.
        /// </summary>
        readonly ConcurrentBag<MemoryMappedFile> _files;
        /// <summary>
        /// Slots that no stream owns; the most recently returned slot is handed out first.
        /// </summary>
        readonly ConcurrentStack<Tuple<MemoryMappedFile, long>> _free;
        /// <summary>
        /// Streams finished by CompleteWrite, dequeued in the order they were completed.
        /// </summary>
        readonly ConcurrentQueue<Stream> _completeStreams;

        /// <summary>
        /// 0 while live and 1 once Dispose has started; it is switched atomically in Dispose.
        /// </summary>
        int _isDisposed;
        /// <summary>
        /// Numbers this controller's files, starting at 1.
        /// </summary>
        long _secondaryCounter;

        public bool IsDisposed { get { return _isDisposed == 1; } }

        /// <summary>
        /// Reports false after disposal, even if streams are still queued.
        /// </summary>
        public bool HasPendingStreams { get { return _isDisposed == 0 && _completeStreams.Count > 0; } }

        public DoubleBufferController()
        {
            // Interlocked.Increment makes the first controller number 1 and keeps numbers distinct
            // across threads.
            _nameFormat = string.Format(CultureInfo.InvariantCulture, NameFormat, Pid, (ulong)Interlocked.Increment(ref _counter));
            _files = new ConcurrentBag<MemoryMappedFile>();
            _free = new ConcurrentStack<Tuple<MemoryMappedFile, long>>();
            _completeStreams = new ConcurrentQueue<Stream>();
        }

        /// <summary>
        /// Takes a free slot. When none is left, it creates a new file, keeps that file's slot at
        /// offset 0 and pushes the rest; with 4096-byte pages that pushes offsets 4096 through
        /// 1048576, which is 256 slots, so the next 256 calls need no new file. The returned slot
        /// has a null view, and nothing is mapped until ReacquireMemory.
        /// </summary>
        Tuple<MemoryMappedFile, long, MemoryMappedViewStream> AcquireFreeStream()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("DoubleBufferController");

            Tuple<MemoryMappedFile, long> tuple;

            if (!_free.TryPop(out tuple))
            {
                // DelayAllocatePages reserves the file without committing its pages until they are
                // touched, and HandleInheritability.None keeps the handle out of child processes.
                MemoryMappedFile file = MemoryMappedFile.CreateNew(
                    string.Format(CultureInfo.InvariantCulture, _nameFormat, (ulong)Interlocked.Increment(ref _secondaryCounter)),
                    FileSize,
                    MemoryMappedFileAccess.ReadWrite,
                    MemoryMappedFileOptions.DelayAllocatePages,
                    null,
                    HandleInheritability.None);

                // Tracked here because slots that have been handed out are no longer on the free
                // stack.
                _files.Add(file);
               
                tuple = Tuple.Create(file, 0L);

                long page = PageSize;

                while (page < FileSize)
                {
                    _free.Push(Tuple.Create(file, page));

                    page += PageSize;
                }
            }

            return Tuple.Create(tuple.Item1, tuple.Item2, (MemoryMappedViewStream)null);
        }

        /// <summary>
        /// Gives a slot back for reuse, unmapping it first if it is mapped. Does nothing after
        /// disposal or for a null entry, which is what pages already released during reading hold.
        /// </summary>
        void ReleaseStream(Tuple<MemoryMappedFile, long, MemoryMappedViewStream> stream)
        {
            if (IsDisposed || stream == null)
                return;

            if (stream.Item3 != null)
                stream.Item3.Dispose();

            _free.Push(Tuple.Create(stream.Item1, stream.Item2));
        }

        /// <summary>
        /// Unmaps the view but leaves the slot with its owner. Tuples are immutable, so the caller
        /// must store the returned copy in place of the old one.
        /// </summary>
        Tuple<MemoryMappedFile, long, MemoryMappedViewStream> ReleaseMemory(Tuple<MemoryMappedFile, long, MemoryMappedViewStream> stream)
        {
            if (IsDisposed || stream == null || stream.Item3 == null)
                return stream;

            stream.Item3.Dispose();

            return Tuple.Create(stream.Item1, stream.Item2, (MemoryMappedViewStream)null);
        }

        /// <summary>
        /// Maps exactly one page at the slot's offset; a slot that is already mapped is returned as
        /// is.
        /// </summary>
        Tuple<MemoryMappedFile, long, MemoryMappedViewStream> ReacquireMemory(Tuple<MemoryMappedFile, long, MemoryMappedViewStream> stream)
        {
            if (IsDisposed || stream == null || stream.Item3 != null)
                return stream;

            return Tuple.Create(stream.Item1, stream.Item2, stream.Item1.CreateViewStream(stream.Item2, PageSize, MemoryMappedFileAccess.ReadWrite));
        }

        /// <summary>
        /// Each call gives a new, empty stream in write mode that draws its slots from this
        /// controller.
        /// </summary>
        public DoubleBufferStream GetWriteableStream()
        {
            return new DoubleBufferViewStream(this);
        }

        /// <summary>
        /// Called by CompleteWrite to hand the finished stream to readers.
        /// </summary>
        void EnqueueStream(Stream stream)
        {
            _completeStreams.Enqueue(stream);
        }

        /// <summary>
        /// Never blocks; it returns false with a null stream when nothing is queued.
        /// </summary>
        public bool TryDequeueStream(out Stream stream)
        {
            return _completeStreams.TryDequeue(out stream);
        }

        /// <summary>
        /// Returns null when nothing is queued.
        /// </summary>
        public Stream TryDequeueStream()
        {
            Stream stream;

            TryDequeueStream(out stream);

            return stream;
        }

        /// <summary>
        /// Exchange lets only the first call run the cleanup. If the cleanup throws, the flag goes
        /// back to 0 so a later Dispose can try again, and the exception propagates.
        /// </summary>
        public void Dispose()
        {
            if (Interlocked.Exchange(ref _isDisposed, 1) == 0)
            {
                try
                {
                    Dispose(true);
                }
                catch
                {
                    _isDisposed = 0;

                    throw;
                }
            }
        }

        void Dispose(bool disposing)
        {
            if (disposing)
            {
                MemoryMappedFile file;

                while (_files.TryTake(out file))
                    file.Dispose();

                Stream stream;

                // The flag is already 1 here, so each stream's own Dispose finds ReleaseStream
                // returning at once and pushes no slots back onto the stack being drained.
                while (_completeStreams.TryDequeue(out stream))
                    stream.Dispose();

                Tuple<MemoryMappedFile, long> tuple;

                // Drains the free stack; a file appears here once for each of its free slots.
                while (_free.TryPop(out tuple))
                    tuple.Item1.Dispose();
            }
        }

        /// <summary>
        /// Stores a stream as a list with one slot per page and maps at most one slot at a time;
        /// the page index is Position / PageSize. It starts in write mode and becomes read-only
        /// after CompleteWrite.
        /// </summary>
        sealed class DoubleBufferViewStream : DoubleBufferStream
        {
            /// <summary>
            /// Selects write mode (false) or read mode (true); once set to true it is never
            /// cleared.
            /// </summary>
            bool _isCompleted;
            long _length;
            long _position;
            readonly DoubleBufferController _controller;
            /// <summary>
            /// Entry i covers bytes from i * PageSize up to (i + 1) * PageSize; entries become null
            /// once they are released while reading.
            /// </summary>
            List<Tuple<MemoryMappedFile, long, MemoryMappedViewStream>> _views;
            MemoryMappedViewStream _currentView;
            /// <summary>
            /// Stays -1 until the first page is mapped.
            /// </summary>
            int _currentIndex;
            /// <summary>
            /// In read mode, the lowest page index that EnsurePage has not yet released.
            /// </summary>
            int _free;

            public override bool CanRead { get { return _isCompleted; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return !_isCompleted; } }
            public override long Length { get { return _length; } }

            public override long Position
            {
                get { return _position; }
                set { Seek(value, SeekOrigin.Begin); }
            }

            /// <summary>
            /// These forward to the mapped view, so they need a page to have been mapped by an
            /// earlier read or write.
            /// </summary>
            public override bool CanTimeout { get { return _currentView.CanTimeout; } }

            public override int ReadTimeout
            {
                get { return _currentView.ReadTimeout; }
                set { _currentView.ReadTimeout = value; }
            }

            public override int WriteTimeout
            {
                get { return _currentView.WriteTimeout; }
                set { _currentView.WriteTimeout = value; }
            }

            /// <summary>
            /// No slot is taken until the first write or SetLength.
            /// </summary>
            public DoubleBufferViewStream(DoubleBufferController controller)
            {
                _controller = controller;
                _views = new List<Tuple<MemoryMappedFile, long, MemoryMappedViewStream>>();
                _currentIndex = -1;
            }

            /// <summary>
            /// Call before reading or writing to the stream to ensure the corrent page is swapped in
            /// </summary>
            /// <returns>True on success</returns>
            bool EnsurePage()
            {
                // Example with 4096-byte pages: Position 10000 gives page 2.
                int index = (int)(Position / PageSize);

                if (index == _currentIndex)
                    return true;

                // In read mode, a page past the last slot, or one already released, cannot be
                // mapped again, so returning false ends the caller's loop.
                if (_isCompleted)
                {
                    // If complete and requested page index is beyond allocated memory then out of range
                    if (index >= _views.Count || _views[index] == null)
                        return false;
                }

                // Unmaps the page being left, so the stream holds at most one view.
                if (_currentIndex >= 0)
                {
                    // Release memory for current view
                    _views[_currentIndex] = _controller.ReleaseMemory(_views[_currentIndex]);
                }
                
                // Allocate memory for new pages if required
                while (_views.Count < index)
                    _views.Add(_controller.AcquireFreeStream());
                
                // This will assign 
                // 1. _currentView, 
                // 2. _currentIndex, 
                // 3. _views[index], 
                // 4. _free,
                // 5. all streams between _free and index will be allocated
                Tuple<MemoryMappedFile, long, MemoryMappedViewStream> view = _views[index] = _controller.ReacquireMemory(_views[index]);
                
                // The new page's view becomes the one that reads and writes go through.
                _currentView = view.Item3;
                _currentIndex = index;
                
                // Only in read mode: releases every page below the new one, nulling the entry
                // first, and advances _free so each page is released once. For example, moving
                // from page 0 to page 1 returns page 0's slot to the controller.
                while (_free < index && _isCompleted)
                {
                    // Dispose of views behind the current view if the stream is complete (read only
                    // mode)

                    view = _views[_free];
                    _views[_free] = null;

                    _controller.ReleaseStream(view);

                    _free++;
                }

                return true;
            }

            /// <summary>
            /// Runs the same steps as EnsurePage, finishes synchronously and wraps the result in a
            /// completed task.
            /// </summary>
            Task<bool> EnsurePageAsync()
            {
                // ReSharper disable once InconsistentNaming
                int index = (int)(Position / PageSize);

                if (index == _currentIndex)
                    return Task.FromResult(true);

                if (_isCompleted)
                {
                    // If complete and requested page index is beyond allocated memory then out of range
                    if (index >= _views.Count || _views[index] == null)
                        return Task.FromResult(false);
                }

                if (_currentIndex >= 0)
                {
                    // Release memory for current view
                    _views[_currentIndex] = _controller.ReleaseMemory(_views[_currentIndex]);
                }

                // Allocate memory for new pages if required
                while (_views.Count <= index)
                    _views.Add(_controller.AcquireFreeStream());

                // This will assign 
                // 1. _currentView, 
                // 2. _currentIndex, 
                // 3. _views[index], 
                // 4. _free,
                // 5. all streams between _free and index will be allocated
                Tuple<MemoryMappedFile, long, MemoryMappedViewStream> view = _views[index] = _controller.ReacquireMemory(_views[index]);
                
                _currentView = view.Item3;
                _currentIndex = index;

                // In read mode this walks from page 0 on every page change without touching _free;
                // entries that are already null reach ReleaseStream, which ignores them.
                for (int i = 0; i < index && _isCompleted; i++)
                {
                    // Dispose of views behind the current view if the stream is complete (read only
                    // mode)

                    view = _views[i];
                    _views[i] = null;

                    _controller.ReleaseStream(view);
                }

                return Task.FromResult(true);
            }

            /// <summary>
            /// Copies up to the end of the data, taking at most the rest of one page per pass and
            /// mapping pages through EnsurePage.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                // ReSharper disable once InconsistentNaming
                if (!CanRead)
                    throw new InvalidOperationException();

                // Clamps the request to the bytes left: with Length 10000 and Position 9000, a
                // count of 4096 reads 1000.
                count = (int)Math.Min(count, Length - Position);

                int totalRead = 0;

                // Stops once the request is met or EnsurePage reports that the page is gone.
                while (count > 0 && EnsurePage())
                {
                    // ReSharper disable once InconsistentNaming
                    long offsetInPage = Position % PageSize;
                    // ReSharper disable once InconsistentNaming
                    long remainingInPage = PageSize - offsetInPage;
                    // ReSharper disable once InconsistentNaming
                    int willRead = (int)Math.Min(count, remainingInPage);

                    // Example: Position 10000 with 4096-byte pages is offset 1808 in page 2, so at
                    // most 2288 bytes come from this page.
                    _currentView.Position = offsetInPage;

                    // ReSharper disable once RedundantAssignment
                    willRead = _currentView.Read(buffer, offset, willRead);

                    offset += willRead;
                    totalRead += willRead;
                    count -= willRead;
                    // Advancing Position is what makes the next EnsurePage move to the following
                    // page.
                    Position += willRead;
                }

                // The number of bytes actually copied, or 0 when already at the end.
                return totalRead;
            }

            /// <summary>
            /// Same as Read, but awaits the page setup and the view's read.
            /// </summary>
            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                // ReSharper disable once InconsistentNaming
                if (!CanRead)
                    throw new InvalidOperationException();

                count = (int)Math.Min(count, Length - Position);

                int totalRead = 0;

                while (count > 0 && await EnsurePageAsync())
                {
                    // ReSharper disable once InconsistentNaming
                    long offsetInPage = Position % PageSize;
                    // ReSharper disable once InconsistentNaming
                    long remainingInPage = PageSize - offsetInPage;
                    // ReSharper disable once InconsistentNaming
                    int willRead = (int)Math.Min(count, remainingInPage);

                    _currentView.Position = offsetInPage;

                    willRead = await _currentView.ReadAsync(buffer, offset, willRead, cancellationToken);

                    offset += willRead;
                    totalRead += willRead;
                    count -= willRead;
                    Position += willRead;
                }

                return totalRead;
            }

            /// <summary>
            /// Only moves the position; the page for that position is mapped by the next read or
            /// write.
            /// </summary>
            public override long Seek(long offset, SeekOrigin origin)
            {
                switch (origin)
                {
                    case SeekOrigin.Begin:
                        _position = offset;
                        break;
                    case SeekOrigin.Current:
                        // The Position setter calls back into Seek with Begin, so this ends as an
                        // absolute assignment.
                        Position += offset;
                        break;
                    case SeekOrigin.End:
                        Position -= offset;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("origin");
                }

                return Position;
            }

            /// <summary>
            /// Grows the length first so a slot exists for every page up to the new end, then
            /// copies page by page. For example, Position 4000 and count 200 with 4096-byte pages
            /// write 96 bytes at the end of page 0 and 104 at the start of page 1.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                if (!CanWrite)
                    throw new InvalidOperationException();
                
                // Math.Max means a write inside existing data never shortens the stream.
                SetLength(Math.Max(Length, Position + count));

                while (count > 0)
                {
                    // The result is ignored because in write mode the false branches are not
                    // reached, so it returns true.
                    EnsurePage();

                    long offsetInPage = Position % PageSize;
                    long remainingInPage = PageSize - offsetInPage;
                    int willWrite = (int)Math.Min(count, remainingInPage);

                    _currentView.Position = offsetInPage;
                    _currentView.Write(buffer, offset, willWrite);

                    offset += willWrite;
                    count -= willWrite;
                    Position += willWrite;
                }
            }

            /// <summary>
            /// Same as Write, but awaits the page setup and each chunk.
            /// </summary>
            public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                if (!CanWrite)
                    throw new InvalidOperationException();
                
                SetLength(Math.Max(Length, Position + count));

                while (count > 0)
                {
                    await EnsurePageAsync();

                    long offsetInPage = Position % PageSize;
                    long remainingInPage = PageSize - offsetInPage;
                    int willWrite = (int)Math.Min(count, remainingInPage);

                    _currentView.Position = offsetInPage;
                    
                    await _currentView.WriteAsync(buffer, offset, willWrite, cancellationToken);

                    offset += willWrite;
                    count -= willWrite;
                    Position += willWrite;
                }
            }

            /// <summary>
            /// Resizes the slot list to a page count derived from value, returning trimmed slots
            /// and adding unmapped ones. For example, value 10000 with 4096-byte pages gives 14096
            /// / 4096 = 3 slots, and value 0 gives 1.
            /// </summary>
            public override void SetLength(long value)
            {
                // ReSharper disable once InconsistentNaming
                long count = ((int) (value + PageSize)/PageSize);

                // Trims from the end and hands each slot back to the controller.
                while (_views.Count > count)
                {
                    Tuple<MemoryMappedFile, long, MemoryMappedViewStream> tuple =
                        _views[_views.Count - 1];
                    
                    _views.RemoveAt(_views.Count - 1);
                    
                    _controller.ReleaseStream(tuple);
                }

                while (_views.Count < count)
                    _views.Add(_controller.AcquireFreeStream());
                
                _length = value;
            }

            /// <summary>
            /// This stream keeps no buffer of its own; Write passes bytes straight to the mapped
            /// view.
            /// </summary>
            public override void Flush()
            {
            }

            /// <summary>
            /// Returns an already completed task.
            /// </summary>
            public override Task FlushAsync(CancellationToken cancellationToken)
            {
                // ReSharper disable once RedundantCast
                return Task.FromResult((int) 0);
            }

            /// <summary>
            /// Runs only once: it switches to read mode, rewinds to 0 and queues the stream on the
            /// controller. If another page is still mapped, the first read swaps it for page 0.
            /// </summary>
            public override void CompleteWrite()
            {
                if (!_isCompleted)
                {
                    _isCompleted = true;
                    _position = 0;

                    _controller.EnqueueStream(this);
                }
            }

            /// <summary>
            /// Gives back every slot not already released; once the controller is disposed,
            /// ReleaseStream does nothing.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    foreach (Tuple<MemoryMappedFile, long, MemoryMappedViewStream> view in _views.Where(x => x != null))
                        _controller.ReleaseStream(view);

                    // Clearing the list means a second Dispose finds no slots to release.
                    _views.Clear();
                }
            }
        }
    }
}
