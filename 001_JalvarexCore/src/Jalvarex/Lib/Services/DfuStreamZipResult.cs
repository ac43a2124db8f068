/*
 * Lists the outcomes of reading a firmware zip stream, from Success to the download, manifest and
 * file failures.
 */
namespace Jalvarex.Lib.Services
{
    public enum DfuStreamZipResult
    {
        Success,
        NoManifest,
        InvalidManifest,
        FileNotFound,
        TypeNotFound,
        DownloadFailed,
    }
}
