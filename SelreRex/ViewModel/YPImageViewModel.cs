using System;
using System.Threading.Tasks;
using Android.Graphics;
using DataModel.Model;
using DataModel.ViewModel;

namespace SelreRex.ViewModel
{
    /// <summary>
    /// An image of a process screen (YPImageValue: the PNG as base64), decoded once and shared by the components that show it
    /// (one instance per image id from the ServiceLocator).
    /// </summary>
    public class YPImageViewModel : BaseViewModel
    {
        private Bitmap _Image;
        private bool _Loaded;

        public Bitmap Image { get { return _Image; } private set { Set(ref _Image, value); } }

        public bool Loaded { get { return _Loaded; } private set { Set(ref _Loaded, value); } }

        public YPImageViewModel()
        {
        }

        /// <summary>
        /// Decode the image data; Loaded tells whether it could be. Done before the task returns, so the component that awaits
        /// it has its image when its view is made.
        /// </summary>
        /// <param name="image">Image value from the screen's ImageList</param>
        public Task SetImage(YPImageValue image)
        {
            byte[] data;
            try
            {
                // A null image or null data decodes to no bytes. Malformed base64 also counts as
                // no data instead of throwing.
                data = Convert.FromBase64String(image?.Data ?? string.Empty);
            }
            catch (FormatException)
            {
                data = new byte[0];
            }

            // Empty data skips the decoder. BitmapFactory returns null for data it cannot decode,
            // so Loaded is false then as well.
            Bitmap bitmap = data.Length == 0 ? null : BitmapFactory.DecodeByteArray(data, 0, data.Length);
            Image = bitmap;
            Loaded = bitmap != null;
            // All work is done synchronously, so the returned task has already completed.
            return Task.CompletedTask;
        }
    }
}
