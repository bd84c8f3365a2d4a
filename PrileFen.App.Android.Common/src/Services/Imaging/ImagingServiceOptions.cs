/*
 * Holds imaging service options; the cache directory may be left null.
 */
namespace PrileFen.App.Android.Common.Services.Imaging;

public class ImagingServiceOptions
{
    public Java.IO.File? CacheDirectory { get; set; }
}
