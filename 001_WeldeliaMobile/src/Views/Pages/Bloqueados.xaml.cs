/*
 * Shows the user's blocked-user list as a pull-to-refresh ListView and lets the user unblock an
 * entry. On each appearance the page registers itself with BloqueioMobileService as an observer,
 * subscribes to the cell's "Apagar" message and reloads the rows from the service. It undoes both
 * registrations when it disappears. UpdateItem and UpdateList merge incoming models into the shown
 * collection on the main thread: replace, drop or append by Id, then re-sort by Nome.
 * CriarListView swaps in a brand-new ListView whenever the page needs a fresh or empty state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Models.Usuario;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class Bloqueados : ContentPage, IUsuarioBloqueioObserver
	{
		/// <summary>
		/// Holds the ListView currently set as the page Content. CriarListView replaces it, and it
		/// stays null until the first OnAppearing builds one.
		/// </summary>
		protected ListView List { get; set; }

		public Bloqueados ()
		{
			InitializeComponent ();

		    try
		    {
		        Icon = "menu_bloqueados";
		        Title = FormatHelper.GetString("ListaBloqueio");

		        NavigationPage.SetHasNavigationBar(this, true);
		        NavigationPage.SetBackButtonTitle(this, string.Empty);

                // Atualizar is async void, so the started task ends at its first await. Its errors
                // are handled inside Atualizar, not through this task.
                Task.Factory.StartNew(Atualizar);
		    }
		    catch (Exception ex)
		    {
		        ErrorHelper.TratarErro(this, "Load", ex);
		    }
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Paired with RemoverObservador in OnDisappearing, so the observer callbacks below
                // reach the page only while it is shown.
                BloqueioMobileService.RegistrarObservador(this);

                // The cell sends itself, and its BindingContext is the row's model. Unsubscribing
                // in OnDisappearing keeps repeated appearances from stacking handlers and opening
                // several confirmations per tap.
                MessagingCenter.Subscribe<BloqueadoCell>(this, "Apagar", send =>
                {
                    var model = send.BindingContext as UsuarioBloqueioModel;
                    if (model == null)
                        return;

                    UserDialogs.Instance.Confirm(new ConfirmConfig
                    {
                        Title = FormatHelper.GetString("RemoverBloqueado"),
                        Message = FormatHelper.GetString("ExcluirBloqueadoMensagem"),
                        OkText = FormatHelper.GetString("Sim"),
                        CancelText = FormatHelper.GetString("Nao"),
                        OnConfirm = r =>
                        {
                            if (r)
                                RemoverBloqueado(model);
                        }
                    });
                });

                // Reloads the rows on every appearance, discarding whatever list was shown before.
                PopulaTela();
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnAppearing", ex);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                MessagingCenter.Unsubscribe<BloqueadoCell>(this, "Apagar");
                BloqueioMobileService.RemoverObservador(this);

                GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnDisappearing", ex);
            }
            finally
            {
                base.OnDisappearing();
            }
        }

        private async void RemoverBloqueado(UsuarioBloqueioModel item)
        {
            try
            {
                // With no connection, the method reports it and returns before any loading
                // indicator is shown.
                var temInternet = await App.UnitOfWork.IsOnline();
                if (!temInternet)
                {
                    UserDialogs.Instance.ShowError(FormatHelper.GetString("PrecisaInternet"), 2000);
                    return;
                }

                UserDialogs.Instance.ShowLoading(FormatHelper.GetString("RemovendoBloqueado"), MaskType.Clear);
                using (var servico = new BloqueioMobileService(App.UnitOfWork))
                {
                    var result = await servico.Desbloquear(item.Id);
                    // On failure, the loading mask is hidden before the alert so it does not cover
                    // the dialog.
                    if (!result)
                    {
                        UserDialogs.Instance.HideLoading();
                        await DisplayAlert(FormatHelper.GetString("Erro"), FormatHelper.GetString("Erro_RemoverBloqueado"), FormatHelper.GetString("Ok"));
                        return;
                    }
                    // This method does not touch the list itself. The row changes only through the
                    // observer callbacks or a later reload.
                    UserDialogs.Instance.ShowSuccess(FormatHelper.GetString("Sucesso_RemoverBloqueado"), 2000);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "RemoverBloqueado", ex);
            }
            finally
            {
                // Runs on every path, including exceptions, so the loading mask never stays up.
                UserDialogs.Instance.HideLoading();
            }
        }

	    private void PopulaTela()
        {
            // Builds views, so it is marshalled to the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    CriarListView();
                    List.Header = new WeldeliaHeaderLoad();

                    // The await gives the UI loop a turn, so the loading header can be drawn
                    // before the query starts.
                    await Task.Delay(100);

                    using (var servico = new BloqueioMobileService(App.UnitOfWork))
                    {
                        var source = await servico.Listar();
                        // An empty result gets a new ListView with the empty-state header instead
                        // of the loading header, and its ItemsSource is left null.
                        if (!source.Any())
                        {
                            CriarListView();
                            List.Header = new WeldeliaHeaderEmpty("SemBloqueados");
                            return;
                        }

                        // The loading header is removed only once there are rows to show.
                        List.Header = null;
                        List.ItemsSource = new ObservableCollection<UsuarioBloqueioModel>(source);
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.TratarErro(this, "PopulaTela", ex);
                }
            });
        }

	    protected async void Atualizar()
	    {
	        try
	        {
	            using (var servico = new BloqueioMobileService(App.UnitOfWork))
	            {
	                await servico.Sincronizar(true);
	            }
	        }
	        catch (Exception ex)
	        {
	            ErrorHelper.TratarErro(this, "Atualizar", ex);
	        }
	        finally
	        {
                // List can still be null here when the constructor's sync finishes before
                // OnAppearing has built the view.
                if (List != null)
	                List.IsRefreshing = false;
	        }
	    }

	    private void CriarListView()
	    {
            List = null;

	        List = new ListView
	        {
	            IsPullToRefreshEnabled = true,
                HasUnevenRows = false,
                RowHeight = 81,
                SeparatorVisibility = SeparatorVisibility.None
            };

	        // Replacing Content drops the previous ListView together with its header and items.
	        Content = List;

	        // Pull-to-refresh runs the same sync as the constructor. Atualizar's finally block
	        // clears IsRefreshing.
	        List.RefreshCommand = new Command(() => Atualizar());

            List.ItemTemplate = new DataTemplate(typeof(BloqueadoCell));
	    }

	    public void UpdateItem(UsuarioBloqueioModel item)
	    {
	        try
	        {
	            // Callers may be on a background thread, so the collection is changed only on the
	            // main thread.
	            Device.BeginInvokeOnMainThread(() =>
	            {
	                try
	                {
	                    var source = List.ItemsSource as ObservableCollection<UsuarioBloqueioModel>;
	                    // A missing or empty collection means the empty-state view is showing. A
	                    // new list with an empty collection replaces it before merging.
	                    if (source == null || source.Count == 0)
	                    {
	                        CriarListView();
	                        List.ItemsSource = new ObservableCollection<UsuarioBloqueioModel>();
	                        source = List.ItemsSource as ObservableCollection<UsuarioBloqueioModel>;
	                    }

	                    // Merge rule: a matching Id is replaced in place, or just removed when
	                    // Apagado is set. An unknown Id is appended unless Apagado is set.
	                    // Example: rows [Id 1, Id 2] and item Id 2 with Apagado set gives [Id 1].
	                    // Item Id 3 without Apagado gives [Id 1, Id 2, Id 3].
	                    var model = source.FirstOrDefault(n => n.Id == item.Id);
	                    if (model != null)
	                    {
	                        var index = source.IndexOf(model);
	                        source.RemoveAt(index);
	                        if (!item.Apagado)
	                        {
	                            source.Insert(index, item);
	                        }
	                    }
	                    else
	                    {
	                        if (!item.Apagado)
	                        {
	                            source.Add(item);
	                        }
	                    }

	                    // Rows are re-sorted by Nome after each merge. If the merge removed the
	                    // last row, the page switches to a new list showing the empty-state
	                    // header.
	                    if (source.Count > 0)
	                    {
	                        source.Sort(source.OrderBy(p => p.Nome).ToList());
	                    }
	                    else
	                    {
	                        CriarListView();
	                        List.Header = new WeldeliaHeaderEmpty("SemBloqueados");
	                    }
	                }
	                catch (Exception ex)
	                {
	                    ErrorHelper.TratarErro(this, "UpdateItem", ex);
	                }
	            });
	        }
	        catch (Exception ex)
	        {
	            ErrorHelper.TratarErro(this, "UpdateItem", ex);
	        }
	    }

	    public void UpdateList(IList<UsuarioBloqueioModel> lista)
	    {
	        try
	        {
	            // An empty batch returns early, so it never rebuilds or clears the current view.
	            if (!lista.Any())
	                return;

	            Device.BeginInvokeOnMainThread(() =>
	            {
	                try
	                {
	                    var source = List.ItemsSource as ObservableCollection<UsuarioBloqueioModel>;
	                    if (source == null || source.Count == 0)
	                    {
	                        CriarListView();
	                        List.ItemsSource = new ObservableCollection<UsuarioBloqueioModel>();
	                        source = List.ItemsSource as ObservableCollection<UsuarioBloqueioModel>;
	                    }

	                    // Each item follows the same rule as UpdateItem. If an Id repeats in the
	                    // batch, the later entry replaces the earlier one at the same index.
	                    foreach (var item in lista)
	                    {
	                        var model = source.FirstOrDefault(n => n.Id == item.Id);
	                        if (model != null)
	                        {
	                            var index = source.IndexOf(model);
	                            source.RemoveAt(index);
	                            if (!item.Apagado)
	                            {
	                                source.Insert(index, item);
	                            }
	                        }
	                        else
	                        {
	                            if (!item.Apagado)
	                            {
	                                source.Add(item);
	                            }
	                        }
	                    }
		                
                    // Sorting happens once after the whole batch rather than per item. An emptied
                    // collection falls back to the empty-state view.
                    if (source.Count > 0)
                    {
                        source.Sort(source.OrderBy(p => p.Nome).ToList());
                    }
                    else
                    {
                        CriarListView();
                        List.Header = new WeldeliaHeaderEmpty("SemBloqueados");
                    }
                }
	                catch (Exception ex)
	                {
	                    ErrorHelper.TratarErro(this, "UpdateList", ex);
	                }
	            });
	        }
	        catch (Exception ex)
	        {
	            ErrorHelper.TratarErro(this, "UpdateList", ex);
	        }
	    }
	}
}
