/*
 * Shares a bounded list of string entries through a memory-mapped file. The map is named on
 * Windows and backed by a temp-folder file elsewhere. Its layout is a header holding a version and
 * a count, followed by fixed-size slots used as a ring of MaxCount entries. Writes go through
 * OpenWriter, which holds Lock, rereads the header, runs the write, then bumps version and count
 * and writes the header back. Readers compare the header version with their own FileVersion and,
 * when it is newer, copy entries into Contents, which keeps at most the last MaxCount strings.
 * Initialize must run first, since it opens the map and sets the slot size.
 */
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using MELDADEX.Framework.Structural;
using System.Text;

namespace MELDADEX.Framework.Structural
{
    public class MELDADEXMemoryCache : MELDADEXMemoryCache<MELDADEXMemoryCacheInitArgument>
    {
    }

    public abstract class MELDADEXMemoryCache<TArgs> : MELDADEXInitializableComponent<TArgs>, IRMHMemoryCache<TArgs> where TArgs : MELDADEXMemoryCacheInitArgument
    {
        /// <summary>
        /// Local copy of the newest entries; index 0 holds the entry numbered SmallestIndex.
        /// </summary>
        public List<string> Contents { get; private set; } = new List<string>();

        public string Name => this.InitArgument.Name;

        public bool IsReadOnly => this.InitArgument.IsReadOnly;

        public int MaxCount => this.InitArgument.MaxCount;

        public int MaxEntryLength => this.InitArgument.MaxEntryLength;

        public long Capacity { get; private set; }

        /// <summary>
        /// Header version this instance has caught up to; ReadAll and ReadNew treat a larger header
        /// version as new data.
        /// </summary>
        public long FileVersion { get; private set; }

        /// <summary>
        /// Number of entries appended so far, as last adopted from the header; it keeps growing
        /// past MaxCount while slots wrap around.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Oldest entry number still held in the ring, e.g. Count 25 and MaxCount 10 give 15.
        /// </summary>
        public int SmallestIndex => Math.Max(0, Count - this.MaxCount);

        /// <summary>
        /// Header values as last read from the map, which run ahead of FileVersion and Count when
        /// another writer has appended.
        /// </summary>
        protected long InMemoryFileVersion { get; private set; }

        protected int InMemoryCount { get; private set; }

        protected long OneEntryByteCount { get; private set; }

        /// <summary>
        /// Byte offset where slot 0 starts, past the header.
        /// </summary>
        private const long FirstLength = 24;

        private MemoryMappedFile mappedFile;

        public static bool Exists(string name)
        {
            return MELDADEXGlobalLocker.Exists(name);
        }

        public IDisposable Lock()
        {
            return new MELDADEXGlobalLocker(Name);
        }

        public void OpenWriter(Action<BinaryWriter> action)
        {
            using (Lock())
            {
                using (var viewStream = mappedFile.CreateViewStream(0, 0, MemoryMappedFileAccess.ReadWrite))
                {
                    ReadInMemoryHeader(viewStream);
                    // True only if this instance had seen every earlier write; only then can it
                    // adopt the new header values without skipping entries written by others.
                    var isCurrent = InMemoryFileVersion == FileVersion;

                    using (var writer = new BinaryWriter(viewStream))
                    {
                        action.Invoke(writer);
                        // Each call counts as one entry and one version, whatever the action
                        // wrote.
                        InMemoryCount++;
                        InMemoryFileVersion++;

                        UpdateInMemoryHeader(writer);

                        // When behind, Count and FileVersion stay old, so the next ReadNew or
                        // ReadAll fetches other writers' entries together with this one.
                        if (isCurrent)
                        {
                            FileVersion = InMemoryFileVersion;
                            Count = InMemoryCount;
                        }
                    }
                }
            }
        }

        public void Append(object entry)
        {
            Append(JsonConvert.SerializeObject(entry));
        }

        public void Append(string content)
        {
            OpenWriter((writer) =>
            {
                // InMemoryCount was just read under the lock, so it is the next entry number; its
                // slot may still hold an older entry, which gets overwritten.
                var currentPosition = GetCurrentPosition(InMemoryCount);
                writer.BaseStream.Seek(currentPosition, SeekOrigin.Begin);

                // Two trims happen here: first to MaxEntryLength characters, then one character at
                // a time until the UTF-8 bytes fit the slot minus room for BinaryWriter's length
                // prefix and one spare byte. With a 200-byte slot the limit is 195 bytes.
                if (content.Length > MaxEntryLength)
                {
                    content = content.Substring(0, MaxEntryLength);
                }

                while (Encoding.UTF8.GetByteCount(content) > OneEntryByteCount - sizeof(int) - 1)
                {
                    content = content.Substring(0, content.Length - 1);
                }

                // Only an up-to-date instance adds the entry locally, since a stale one would
                // place it after entries it has not yet read.
                if (InMemoryFileVersion == FileVersion)
                {
                    this.Contents.Add(content);
                    if (this.Contents.Count > MaxCount)
                    {
                        this.Contents.RemoveRange(0, this.Contents.Count - MaxCount);
                    }
                }

                writer.Write(content);
            });
        }

        /// <summary>
        /// Writes a length-prefixed string into the slot for the given entry number without
        /// touching the header; the writer must come from OpenWriter.
        /// </summary>
        public void WriteAt(int index, string content, BinaryWriter writer)
        {
            var currentPosition = GetCurrentPosition(index);
            writer.BaseStream.Seek(currentPosition, SeekOrigin.Begin);
            writer.Write(content);
        }

        /// <summary>
        /// Overwrites consecutive slots from index onward in one locked write, while OpenWriter
        /// still adds only one to the count and version.
        /// </summary>
        public void WriteAt(int index, List<string> contents)
        {
            OpenWriter((writer) =>
            {
                var currentIndex = index;

                foreach (var content in contents)
                {
                    WriteAt(currentIndex, content, writer);

                    currentIndex++;
                }
            });
        }

        public string ReadAt(int index)
        {
            // ToList forces the lazy ReadNew to run, so Count and Contents catch up before the
            // range checks.
            if (index >= Count) { this.ReadNew().ToList(); }
            if (index >= Count) { return string.Empty; }
            if (index < SmallestIndex) { return string.Empty; }

            // Contents starts at SmallestIndex, so with Count 25 and MaxCount 10, index 18 maps to
            // Contents[3].
            var inMemoryIndex = index - SmallestIndex;
            if (inMemoryIndex >= Contents.Count) { return string.Empty; }

            return Contents[inMemoryIndex];
        }

        public IEnumerable<string> ReadAll()
        {
            // Reads without Lock; a header version no newer than FileVersion means nothing
            // changed, so the cached list is returned.
            using (var viewStream = mappedFile.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
            {
                using (var reader = new BinaryReader(viewStream))
                {
                    this.InMemoryFileVersion = reader.ReadInt64();
                    if (this.InMemoryFileVersion <= FileVersion) { return Contents; }

                    this.InMemoryCount = (int)reader.ReadInt64();
                    this.Contents.Clear();
                    // Rebuilds Contents from the last MaxCount entry numbers, e.g. count 25 and
                    // MaxCount 10 reads entries 15 to 24.
                    for (var i = Math.Max(0, InMemoryCount - MaxCount); i < InMemoryCount; i++)
                    {
                        this.Contents.Add(ReadLine(reader, i));
                    }

                    FileVersion = InMemoryFileVersion;
                    Count = InMemoryCount;
                }
            }

            return Contents;
        }

        /// <summary>
        /// As an iterator it does nothing until enumerated, and FileVersion and Count advance only
        /// once the caller enumerates to the end.
        /// </summary>
        public IEnumerable<string> ReadNew()
        {
            using (var viewStream = mappedFile.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
            {
                using (var reader = new BinaryReader(viewStream))
                {
                    this.InMemoryFileVersion = reader.ReadInt64();
                    if (this.InMemoryFileVersion <= FileVersion) { yield break; }

                    this.InMemoryCount = (int)reader.ReadInt64();
                    // Reads only entries after those already known; if more than MaxCount arrived
                    // since, the earliest come back empty from ReadLine because their slots were
                    // reused.
                    for (var i = Count; i < InMemoryCount; i++)
                    {
                        var content = ReadLine(reader, i);
                        this.Contents.Add(content);

                        yield return content;
                    }

                    if (this.Contents.Count > MaxCount)
                    {
                        this.Contents.RemoveRange(0, this.Contents.Count - MaxCount);
                    }

                    FileVersion = InMemoryFileVersion;
                    Count = InMemoryCount;
                }
            }
        }

        protected string ReadLine(BinaryReader reader, int index)
        {
            if (index < Math.Max(0, InMemoryCount - MaxCount))
            {
                // 현재 파일에 해당 인덱스는 사용할 수 없음.
                return string.Empty;
            }
            // The slot begins with the length prefix written by BinaryWriter, which ReadString
            // uses to know how many bytes to take.
            var currentPosition = GetCurrentPosition(index);
            reader.BaseStream.Seek(currentPosition, SeekOrigin.Begin);
            return reader.ReadString();
        }

        /// <summary>
        /// Slot number of an entry in the ring, the same modulo that GetCurrentPosition applies.
        /// </summary>
        protected int GetInMemoryIndex(int index)
        {
            return (index % MaxCount);
        }

        /// <summary>
        /// With MaxCount 10 and 200-byte slots, entry 13 reuses slot 3 at offset 3 * 200 + 24 =
        /// 624.
        /// </summary>
        protected long GetCurrentPosition(int index)
        {
            return (index % MaxCount) * OneEntryByteCount + FirstLength;
        }
        
        protected override void OnInitialize(TArgs argument)
        {
            base.OnInitialize(argument);

            MemoryMappedFileRights mappedFileRights = IsReadOnly ? MemoryMappedFileRights.Read : MemoryMappedFileRights.Read | MemoryMappedFileRights.Write;
            // The slot size is MaxEntryLength plus the UTF-8 byte count of that many spaces, i.e.
            // 2 * MaxEntryLength. MaxEntryLength 100 gives 200 bytes, and with MaxCount 10 the
            // Capacity is 10 * 200 + 1024 = 3024.
            this.OneEntryByteCount = this.MaxEntryLength + new UTF8Encoding().GetByteCount(string.Empty.PadLeft(MaxEntryLength, ' '));
            this.Capacity = this.MaxCount * this.OneEntryByteCount + 1024;

            // Opening or creating runs under Lock, so the map is created and its header zeroed
            // before another holder of the lock reads it.
            using (Lock())
            {
                try
                {
                    // On Windows a named map is opened, and OpenExisting throws
                    // FileNotFoundException when none exists. Elsewhere a temp-folder file is
                    // mapped, and a missing file raises the same exception, so both cases share
                    // the creation path below.
                    this.mappedFile = OperatingSystem.IsWindows() ? MemoryMappedFile.OpenExisting(GetMemoryMappedFileName(Name), mappedFileRights)
                        : File.Exists(GetMappedFilePath(Name)) ? MemoryMappedFile.CreateFromFile(GetMappedFilePath(Name), FileMode.Open, null, Capacity) : throw new FileNotFoundException();
                }
                catch (FileNotFoundException)
                {
                    // A new map starts with version 0 and count 0, so readers see it as empty.
                    this.mappedFile = OperatingSystem.IsWindows() ? MemoryMappedFile.CreateNew(GetMemoryMappedFileName(Name), Capacity)
                        : MemoryMappedFile.CreateFromFile(GetMappedFilePath(Name), FileMode.CreateNew, null, Capacity);

                    using (var viewStream = mappedFile.CreateViewStream(0, 0, MemoryMappedFileAccess.ReadWrite))
                    {
                        using (var writer = new BinaryWriter(viewStream))
                        {
                            this.InMemoryCount = 0;
                            this.InMemoryFileVersion = 0;
                            this.UpdateInMemoryHeader(writer);
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Releases this instance's handle to the map after the base disposal.
            this.mappedFile.Dispose();
        }

        /// <summary>
        /// Path of the backing file used off Windows: the temp folder plus the class name and the
        /// cache name.
        /// </summary>
        private static string GetMappedFilePath(string name) => Path.Combine(Path.GetTempPath(), $"{nameof(MELDADEXMemoryCache)}-{name}");

        private static string GetMemoryMappedFileName(string name)
        {
            return $"Global\\{nameof(MELDADEXMemoryCache)}-{name}";
        }

        private void ReadInMemoryHeader(MemoryMappedViewStream viewStream)
        {
            using (var reader = new BinaryReader(viewStream, Encoding.UTF8, true))
            {
                ReadInMemoryHeader(reader);
            }
        }

        private void ReadInMemoryHeader(BinaryReader reader)
        {
            reader.BaseStream.Seek(0, SeekOrigin.Begin);

            this.InMemoryFileVersion = reader.ReadInt64();
            this.InMemoryCount = (int)reader.ReadInt64();
        }

        private void UpdateInMemoryHeader(BinaryWriter writer)
        {
            writer.BaseStream.Seek(0, SeekOrigin.Begin);

            writer.Write(InMemoryFileVersion);
            writer.Write(InMemoryCount);
        }
    }
}
