// Stand-in for the FFImageLoading.Forms package: the cached image view. The app sets only what
// Image itself offers (Source, Aspect, sizes, SourceProperty bindings), so this is an Image.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}
