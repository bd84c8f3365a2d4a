// Stand-in for Java.IO and Java.Util: files are plain files of this machine (under the folder the
// host chose for the device).
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            this.Path = path;
        }

        public File(string parent, string child)
        {
            this.Path = System.IO.Path.Combine(parent, child);
        }

        public File(File parent, string child) : this(parent.Path, child)
        {
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(this.Path);

        public string Name => System.IO.Path.GetFileName(this.Path);

        public File AbsoluteFile => new File(this.AbsolutePath);

        public File ParentFile => System.IO.Path.GetDirectoryName(this.AbsolutePath) is string parent ? new File(parent) : null;

        public bool IsDirectory => Directory.Exists(this.Path);

        public bool IsFile => System.IO.File.Exists(this.Path);

        public long FreeSpace => new DriveInfo(this.AbsolutePath).AvailableFreeSpace;

        public long UsableSpace => this.FreeSpace;

        public bool Exists() => System.IO.File.Exists(this.Path) || Directory.Exists(this.Path);

        public bool Mkdirs()
        {
            if (this.Exists())
            {
                return false;
            }
            Directory.CreateDirectory(this.Path);
            return true;
        }

        /// <summary>
        /// Creates every missing parent folder too, unlike java.io.File.mkdir, which returns false
        /// when the parent folder does not exist.
        /// </summary>
        public bool Mkdir() => this.Mkdirs();

        public bool Delete()
        {
            if (System.IO.File.Exists(this.Path))
            {
                System.IO.File.Delete(this.Path);
                return true;
            }
            if (Directory.Exists(this.Path) && !Directory.EnumerateFileSystemEntries(this.Path).Any())
            {
                Directory.Delete(this.Path);
                return true;
            }
            return false;
        }

        public long Length() => System.IO.File.Exists(this.Path) ? new FileInfo(this.Path).Length : 0;

        public long LastModified() => this.Exists() ? new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(this.Path)).ToUnixTimeMilliseconds() : 0;

        public bool RenameTo(File destination)
        {
            try
            {
                if (Directory.Exists(this.Path))
                {
                    Directory.Move(this.Path, destination.Path);
                }
                else
                {
                    System.IO.File.Move(this.Path, destination.Path, true);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public File[] ListFiles() => Directory.Exists(this.Path) ? Directory.EnumerateFileSystemEntries(this.Path).Select(p => new File(p)).ToArray() : null;

        /// <summary>Temporary files go to the device's cache folder.</summary>
        public static File CreateTempFile(string prefix, string suffix)
        {
            // The prefix is not checked here, unlike Java, which throws IllegalArgumentException
            // for a prefix shorter than three characters.
            var folder = Android.StandIn.Device.Current.CacheFolder;
            Directory.CreateDirectory(folder);
            var path = System.IO.Path.Combine(folder, prefix + Guid.NewGuid().ToString("N") + (suffix ?? ".tmp"));
            System.IO.File.WriteAllBytes(path, Array.Empty<byte>());
            return new File(path);
        }

        public override string ToString() => this.Path;

        /// <summary>
        /// Compares absolute paths, so "a" equals the same file named by its full path;
        /// java.io.File.equals compares the path strings as given.
        /// </summary>
        public override bool Equals(object obj) => obj is File other && other.AbsolutePath == this.AbsolutePath;

        public override int GetHashCode() => this.AbsolutePath.GetHashCode();
    }

    public class OutputStream : Java.Lang.Object
    {
        protected OutputStream(Stream stream)
        {
            this.Stream = stream;
        }

        protected Stream Stream { get; }

        public void Write(byte[] buffer, int offset, int count) => this.Stream.Write(buffer, offset, count);

        public Task WriteAsync(byte[] buffer, int offset, int count) => this.Stream.WriteAsync(buffer, offset, count);

        public void Flush() => this.Stream.Flush();

        public void Close() => this.Stream.Dispose();

        protected override void Dispose(bool disposing)
        {
            this.Stream.Dispose();
        }
    }

    public class FileOutputStream : OutputStream
    {
        public FileOutputStream(File file) : base(new FileStream(file.Path, FileMode.Create, FileAccess.Write))
        {
        }
    }
}

namespace Java.Util.Concurrent
{
    public interface IExecutorService : Android.Runtime.IJavaObject
    {
    }

    public static class Executors
    {
        /// <summary>
        /// A thread count of zero or less is accepted here, while Java throws
        /// IllegalArgumentException, and the returned executor runs nothing.
        /// </summary>
        public static IExecutorService NewFixedThreadPool(int threadCount) => new ThreadPoolExecutor(threadCount);

        private sealed class ThreadPoolExecutor : Java.Lang.Object, IExecutorService
        {
            public ThreadPoolExecutor(int threadCount)
            {
                this.ThreadCount = threadCount;
            }

            public int ThreadCount { get; }
        }
    }
}
