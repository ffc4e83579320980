/*
 * Empty view model for the tabbed home page. It adds no members to BasePageModel, so it only
 * carries the base class behavior.
 */
using DLToolkit.PageFactory;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Mobile.Views;

using Weldelia.Models.Base;
using Weldelia.Models.Notificacao;

namespace Weldelia.Mobile.Views.ViewModels
{
	public class TabbedHomeViewModel : BasePageModel
	{
        public TabbedHomeViewModel()
        {
        }
    }
}
