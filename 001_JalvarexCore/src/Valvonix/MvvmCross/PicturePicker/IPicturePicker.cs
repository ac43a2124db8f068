using System.Threading;
using System.Threading.Tasks;

namespace Valvonix.Mvvmcross.PicturePicker
{
    /// <summary>
    /// Picks a picture from the library or the camera and saves it, resized, to targetFile.
    /// </summary>
    public interface IPicturePicker
    {
        bool HasCamera { get; }

        Task<bool> ChoosePictureFromLibrary(string targetFile, CancellationToken? cancel, int maxPixelWidth, int maxPixelHeight, int percentQuality);

        /// <summary>
        /// useFrontCamera and saveToGallery apply only to taking a picture; both methods take the
        /// same size and quality limits.
        /// </summary>
        Task<bool> TakePicture(string targetFile, CancellationToken? cancel, int maxPixelWidth, int maxPixelHeight, int percentQuality, bool useFrontCamera, bool saveToGallery);
    }
}
