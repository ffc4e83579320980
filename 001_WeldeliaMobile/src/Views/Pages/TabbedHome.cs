using System.Collections.Generic;
using System.Linq;
using DLToolkit.PageFactory;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.ViewModels;
using Weldelia.Models;

namespace Weldelia.Mobile.Views.Pages
{
	/// <summary>
	/// The home of RootPage: one tab for each of the company's modules marked as a tab, in their
	/// order.
	/// </summary>
	public class TabbedHome : WeldeliaTabbedPage, IBasePage<TabbedHomeViewModel>
	{
		public TabbedHome()
		{
			Title = FormatHelper.GetString("Home");
			var empresa = new EmpresaMobileService(App.UnitOfWork).Obter(false).Result;
			foreach (var modulo in (empresa?.Modulos ?? new List<Weldelia.Models.Modulo.ModuloEmpresaMobileModel>()).Where(m => m.Aba && !m.Apagado).OrderBy(m => m.OrdemAba))
			{
				if (MenuPage.Modulos.TryGetValue((ModuloSistema)modulo.ModuloId, out var destino))
				{
					Children.Add(destino.Item4());
					Badges.Add(null);
				}
			}
		}
	}
}
