using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Java.IO;
using File = Java.IO.File;

namespace LanriLin.Cache
{
    /// <summary>
    /// A cache of files in one folder, limited to a number of bytes; when a new file makes it larger,
    /// the least recently used files are deleted. The use order is kept in a journal file, so the
    /// cache keeps it across restarts.
    /// </summary>
    public class DiskLruCache
    {
        private readonly IFileManager fileManager;

        private readonly long maxSize;

        /// <summary>
        /// Keys with their file sizes, least recently used first.
        /// </summary>
        private readonly LinkedList<KeyValuePair<string, long>> entries = new LinkedList<KeyValuePair<string, long>>();

        private readonly object gate = new object();

        private DiskLruCache(IFileManager fileManager, long maxSize)
        {
            this.fileManager = fileManager;
            this.maxSize = maxSize;
        }

        public static DiskLruCache Create(File directory, long maxSize)
        {
            var cache = new DiskLruCache(new FolderFileManager(directory), maxSize);
            cache.fileManager.Prepare();
            cache.ReadJournal();
            return cache;
        }

        public long Size
        {
            get
            {
                lock (gate)
                {
                    return entries.Sum(e => e.Value);
                }
            }
        }

        /// <summary>
        /// The cached file of the key, or null on a miss; a hit makes the key the most recently used.
        /// </summary>
        public File Get(string key)
        {
            lock (gate)
            {
                var node = Find(key);
                if (node == null)
                {
                    return null;
                }
                if (!fileManager.Exists(key))
                {
                    entries.Remove(node);
                    WriteJournal();
                    return null;
                }
                entries.Remove(node);
                entries.AddLast(node);
                WriteJournal();
                return fileManager.Get(key);
            }
        }

        /// <summary>
        /// Copies the file into the cache under the key (the caller keeps its file), then deletes the
        /// least recently used files until the cache fits its size again.
        /// </summary>
        public void Put(string key, File file)
        {
            lock (gate)
            {
                var node = Find(key);
                if (node != null)
                {
                    entries.Remove(node);
                }
                var cached = fileManager.Accept(file, key);
                entries.AddLast(new KeyValuePair<string, long>(key, cached.Length()));
                while (entries.Sum(e => e.Value) > maxSize && entries.Count > 1)
                {
                    var eldest = entries.First.Value.Key;
                    entries.RemoveFirst();
                    fileManager.Delete(eldest);
                }
                WriteJournal();
            }
        }

        private LinkedListNode<KeyValuePair<string, long>> Find(string key)
        {
            for (var node = entries.First; node != null; node = node.Next)
            {
                if (node.Value.Key == key)
                {
                    return node;
                }
            }
            return null;
        }

        private void ReadJournal()
        {
            var journal = fileManager.Journal();
            if (!journal.Exists())
            {
                return;
            }
            foreach (var line in System.IO.File.ReadAllLines(journal.Path))
            {
                var parts = line.Split(' ');
                if (parts.Length == 2 && long.TryParse(parts[1], out var size) && fileManager.Exists(parts[0]))
                {
                    var node = Find(parts[0]);
                    if (node != null)
                    {
                        entries.Remove(node);
                    }
                    entries.AddLast(new KeyValuePair<string, long>(parts[0], size));
                }
            }
        }

        private void WriteJournal()
        {
            System.IO.File.WriteAllLines(fileManager.Journal().Path, entries.Select(e => e.Key + " " + e.Value));
        }

        /// <summary>
        /// Keeps the cached files as plain files in the cache folder, named by their keys.
        /// </summary>
        private class FolderFileManager : Java.Lang.Object, IFileManager
        {
            private readonly File directory;

            public FolderFileManager(File directory)
            {
                this.directory = directory;
            }

            public File Accept(File extFile, string name)
            {
                var file = new File(directory, name);
                System.IO.File.Copy(extFile.Path, file.Path, true);
                return file;
            }

            public void Delete(string name)
            {
                new File(directory, name).Delete();
            }

            public bool Exists(string name)
            {
                return new File(directory, name).Exists();
            }

            public File Get(string name)
            {
                return new File(directory, name);
            }

            public File Journal()
            {
                return new File(directory, "journal");
            }

            public void Prepare()
            {
                directory.Mkdirs();
            }
        }
    }
}
