/*
 * List page of appointments. When the binding context is set, the view model's Init runs on a
 * background task. On every appearance the model is registered as an observer with
 * AgendaMobileService and then synchronised, also off the UI thread. Tapping an item runs the view
 * model's VerCompromissoCommand for that item.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DLToolkit.PageFactory;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.ViewModels;

namespace Weldelia.Mobile.Views.Pages
{	
	public partial class AgendaList : ContentPage, IBasePage<AgendaListViewModel>
	{
		public AgendaList ()
		{
			try
			{
				InitializeComponent ();

				NavigationPage.SetHasNavigationBar(this, true);
				NavigationPage.SetBackButtonTitle(this, string.Empty);
			}
			catch (Exception err)
			{
				ErrorHelper.TratarErro(this, "contrutor", err, false);
			}
		}

		protected override void OnBindingContextChanged()
		{
			try
			{
				base.OnBindingContextChanged();

				var model = this.GetPageModel();

				if (model != null)
				{
					// Init runs on a background task, so the page can finish binding without
					// waiting for it.
					System.Threading.Tasks.Task.Factory.StartNew(() =>
					{
						model.Init();
					});
				}
			}
			catch (Exception err)
			{
				ErrorHelper.TratarErro(this, "OnBindingContextChanged", err, false);
			}
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			var model = this.GetPageModel();

			if (model != null)
			{
				System.Threading.Tasks.Task.Factory.StartNew(() =>
				{
					// Registration and Sincronizar run in order within the same task, and are
					// repeated on each appearance.
					AgendaMobileService.RegistrarObservador(model);
					model.Sincronizar();
				});
			}
		}

		protected override void OnDisappearing()
		{
			var model = this.GetPageModel();

			base.OnDisappearing();
		}

		void List_OnItemTapped (object sender, Xamarin.Forms.ItemTappedEventArgs e)
		{
			try
			{
				// Taps on items that are not CompromissoMobileModel are ignored.
				var item = e.Item as CompromissoMobileModel;
				if (item == null)
					return;

				var model = this.GetPageModel();

				if (model.VerCompromissoCommand.CanExecute(item))
					model.VerCompromissoCommand.Execute(item);

				// Clearing the selection removes the highlight from the tapped row.
				List.SelectedItem = null;
			}
			catch (Exception err)
			{
				ErrorHelper.TratarErro(this, "List_OnItemTapped", err, false);
			}
		}
	}
}
