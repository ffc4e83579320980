// Stand-in for ImageCircle (not served by any registry here): an image drawn in a circle. The
// XAML names this assembly, so the stand-in keeps its name.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}
