/*
 * Plain data holder for a page entry: an optional source ContentPage plus free-form code, tag and
 * title values.
 */
using Xamarin.Forms;

namespace Weldelia.Mobile.Views.Base
{
    public class PageItem
    {
        public PageItem()
        {
        }

        public PageItem(ContentPage page)
        {
            Sender = page;
        }


        public object Codigo { get; set; }
        public string Tag { get; set; }
        public string Titulo { get; set; }

        public ContentPage Sender { get; set; }
    }
}
