// Stand-in for FFImageLoading (not served by any registry here): an image view that reports when
// its source has loaded and hands back the image's bytes. No image is decoded or transformed here;
// the transformations are kept for the renderer. The XAML names this assembly, so the stand-in
// keeps its name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
        string Key { get; }
    }
}

namespace FFImageLoading.Transformations
{
    public class CropTransformation : ITransformation
    {
        public CropTransformation(double zoomFactor, double xOffset, double yOffset)
        {
            Key = $"Crop {zoomFactor} {xOffset} {yOffset}";
        }

        public string Key { get; }
    }

    public class CircleTransformation : ITransformation
    {
        public CircleTransformation(double borderSize, string borderHexColor)
        {
            Key = $"Circle {borderSize} {borderHexColor}";
        }

        public string Key { get; }
    }
}

namespace FFImageLoading.Forms
{
    public static class CachedImageEvents
    {
        public class FinishEventArgs : EventArgs
        {
        }
    }

    public class CachedImage : Image
    {
        public static readonly BindableProperty TransformationsProperty = BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage), null);

        public List<ITransformation> Transformations
        {
            get { return (List<ITransformation>)GetValue(TransformationsProperty); }
            set { SetValue(TransformationsProperty, value); }
        }

        public event EventHandler<CachedImageEvents.FinishEventArgs> Finish;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == SourceProperty.PropertyName && Source != null)
                Device.BeginInvokeOnMainThread(() => Finish?.Invoke(this, new CachedImageEvents.FinishEventArgs()));
        }

        /// <summary>The bytes of the image shown (a file or a stream source).</summary>
        public async Task<byte[]> GetImageAsJpgAsync(int quality = 90, int minWidthOrHeight = 0, int maxWidthOrHeight = 0)
        {
            switch (Source)
            {
                case FileImageSource file:
                    return File.ReadAllBytes(file.File);
                case StreamImageSource stream:
                    using (var input = await stream.Stream(CancellationToken.None))
                    using (var output = new MemoryStream())
                    {
                        await input.CopyToAsync(output);
                        return output.ToArray();
                    }
                default:
                    return null;
            }
        }
    }
}
