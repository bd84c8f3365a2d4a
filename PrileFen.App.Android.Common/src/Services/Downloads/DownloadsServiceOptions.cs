/*
 * Plain holder of three directories, one for metadata and one each for internal and external
 * downloads, plus a flag for whether cellular downloads can be enabled.
 */
using Java.IO;

namespace PrileFen.App.Android.Common.Services.Downloads
{
    public class DownloadsServiceOptions
    {
        public File MetadataDirectory { get; set; }

        public File InternalDownloadsDirectory { get; set; }
        public File ExternalDownloadsDirectory { get; set; }

        public bool CanEnableCellularDownloads { get; set; }
    }
}
