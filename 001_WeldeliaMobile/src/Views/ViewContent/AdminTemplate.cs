/*
 * Derives from DataTemplate with an empty constructor, adding no behavior.
 */
using Xamarin.Forms;

using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.Views.ViewContent
{
    public class AdminTemplate : DataTemplate
    {
        public AdminTemplate()
        {

        }
    }
}
