// Stand-in for Plugin.Media's camera: OBRALOR_CAMERA = "0" means the phone has no camera, and a
// photo taken is the picture that OBRALOR_PHOTO names; when that is unset the user cancelled.
using System;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// IsTakePhotoSupported is always true and TakePhotoAsync ignores its options, whereas
    /// Plugin.Media checks the device and resizes and compresses the photo by those options.
    /// </summary>
    public enum PhotoSize
    {
        Custom
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CustomPhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceCamera();

        class DeviceCamera : IMedia
        {
            public Task<bool> Initialize() => Task.FromResult(true);

            public bool IsCameraAvailable => Environment.GetEnvironmentVariable("OBRALOR_CAMERA") != "0";

            public bool IsTakePhotoSupported => true;

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                var path = Environment.GetEnvironmentVariable("OBRALOR_PHOTO");
                return Task.FromResult(string.IsNullOrEmpty(path) ? null : new MediaFile(path));
            }
        }
    }
}
