/*
 * Shows the user's favorite users in a ListView built in code, which is rebuilt whenever the list
 * has to switch between empty and filled. The constructor starts a server sync in the background.
 * OnAppearing registers the page with FavoritoMobileService as an observer, subscribes to the
 * "Perfil" and "Apagar" messages that FavoritoCell rows send, and loads the list; OnDisappearing
 * undoes those registrations. UpdateItem and UpdateList merge pushed changes into the bound
 * ObservableCollection on the main thread. Tapping a row opens a chat with that user, and the cell
 * messages open the profile or confirm removal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DLToolkit.PageFactory;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.ViewModels;
using Acr.UserDialogs;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Models;
using Weldelia.Models.Usuario;
using Xamarin.Forms;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class Favoritos : ContentPage, IUsuarioFavoritobserver
    {
        /// <summary>
        /// Null until CriarListView first runs, and replaced by a new ListView, with no items or
        /// header, every time CriarListView runs again.
        /// </summary>
        protected ListView List { get; set; }

        public Favoritos()
        {
            InitializeComponent();

            try
            {
                Icon = "menu_favorito";

                Title = FormatHelper.GetString("Favoritos");
                NavigationPage.SetHasNavigationBar(this, true);
                NavigationPage.SetBackButtonTitle(this, string.Empty);

                // The sync runs off the constructor's thread. List may still be null when it ends,
                // which is why Atualizar checks it before clearing IsRefreshing.
                Task.Factory.StartNew(() =>
                {
                    Atualizar();
                });
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "Load", exception, false);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Registered only while the page is visible, so observer updates reach UpdateItem
                // and UpdateList only between OnAppearing and OnDisappearing.
                FavoritoMobileService.RegistrarObservador(this);

                MessagingCenter.Subscribe<FavoritoCell>(this, "Perfil", (send) =>
                {
                    var item = send.BindingContext as UsuarioFavoritoModel;

                    if (item != null)
                        ExibirPerfil(item);
                });

                // The row is removed only after the user confirms; if the user cancels, nothing is
                // sent to the service.
                MessagingCenter.Subscribe<FavoritoCell>(this, "Apagar", (send) =>
                {
                    try
                    {
                        var item = send.BindingContext as UsuarioFavoritoModel;

                        if (item != null)
                        {
                            UserDialogs.Instance.Confirm(new ConfirmConfig
                            {
                                Title = FormatHelper.GetString("RemoverFavorito"),
                                Message = FormatHelper.GetString("ExcluirFavoritoMensagem"),
                                OkText = FormatHelper.GetString("Sim"),
                                CancelText = FormatHelper.GetString("Nao"),
                                OnConfirm = r =>
                                {
                                    if (r)
                                        RemoverFavorito(item);
                                }
                            });
                        }
                    }
                    catch(Exception e)
                    {
                        ErrorHelper.TratarErro(this, "Apagar", e, false);
                    }
                });

                // The list is reloaded on every appearance, not only the first, so changes made
                // while the page was hidden show up.
                PopulaTela();
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "OnAppearing", exception, false);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // These match the subscriptions made in OnAppearing; without them, each return to
                // the page would add another handler for the same message.
                MessagingCenter.Unsubscribe<FavoritoCell>(this, "Perfil");
                MessagingCenter.Unsubscribe<FavoritoCell>(this, "Apagar");

                FavoritoMobileService.RemoverObservador(this);

                GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "OnDisappearing", exception, false);
            }
            finally
            {
                // In finally, so the base handler runs even when the cleanup above throws.
                base.OnDisappearing();
            }
        }

        private void ExibirPerfil(UsuarioFavoritoModel item)
        {
            try
            {
                var view = new PerfilUsuarioView
                {
                    BindingContext = new PageItem
                    {
                        Codigo = item.UsuarioFavoritoId
                    }
                };

                // Not awaited; the profile view receives only the favorite user's id through
                // PageItem.Codigo.
                Navigation.PushModalAsync(view);
            }
            catch(Exception e)
            {
                ErrorHelper.TratarErro(this, "ExibirPerfil", e, false);
            }
        }

        private async void RemoverFavorito(UsuarioFavoritoModel item)
        {
            try
            {
                // When offline, the method shows the error for 2000 ms and returns before any
                // service call; the finally block still hides the loading dialog.
                if (!await App.UnitOfWork.IsOnline())
                {
                    UserDialogs.Instance.ShowError(FormatHelper.GetString("PrecisaInternet"), 2000);
                    return;
                }

                UserDialogs.Instance.ShowLoading(FormatHelper.GetString("RemovendoFavorito"), MaskType.Clear);

                using (var servico = new FavoritoMobileService(App.UnitOfWork))
                {
                    // A false result is treated as a failed removal. The loading dialog is hidden
                    // first and the alert follows after a 500 ms pause, so the two are not on
                    // screen together.
                    if (!await servico.Remover(item.Id))
                    {
                        UserDialogs.Instance.HideLoading();

                        await Task.Delay(500);
                        await DisplayAlert(FormatHelper.GetString("Erro"), FormatHelper.GetString("Erro_RemoverFavorito"), FormatHelper.GetString("OK"));

                        return;
                    }

                    UserDialogs.Instance.ShowSuccess(FormatHelper.GetString("Sucesso_RemoverFavorito"), 2000);
                }
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "RemoverFavorito", e, false);
            }
            finally
            {
                // Runs on every path, including the offline return and the failure return that
                // already hid the dialog.
                UserDialogs.Instance.HideLoading();
            }
        }

        private async void ListSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Setting SelectedItem to null below raises ItemSelected again with a null item,
                // and this check makes that second call do nothing.
                if (e.SelectedItem != null)
                {
                    var item = e.SelectedItem as UsuarioFavoritoModel;

                    using (var servico = new MensagemMobileService(App.UnitOfWork))
                    {
                        // Reuses an existing user conversation with this favorite and calls
                        // CriarConversa only when none is found; if both give null, no page opens.
                        var conversa = servico.ObterConversa(TipoConversa.Usuario, item.UsuarioFavoritoId) ?? await servico.CriarConversa(item);

                        if (conversa != null)
                        {
                            App.PageFactory
                                .GetPageAsNewInstance<ConversaPageViewModel>(true)
                                .PushModalPage(true)
                                .SendActionToPageModel<ConversaPageViewModel>(v => v.Init(conversa));
                        }
                    }

                    // Clears the selection so the same row can be tapped again to reopen the chat.
                    List.SelectedItem = null;
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "ListSelected", exception, false);
            }
        }

        private void PopulaTela()
        {
            // Everything runs on the main thread, because the ListView, its header and its items
            // source are changed here.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    //Crio a lista novamente, caso esteja null. Evita NullReferenceException
                    if (List == null)
                    {
                        // A new list starts with the loading header, which stays until Listar
                        // returns.
                        CriarListView();
                        List.Header = new WeldeliaHeaderLoad();
                    }

                    using (var servico = new FavoritoMobileService(App.UnitOfWork))
                    {
                        // Listar is awaited inside the main-thread callback, so the checks below
                        // work on the result after it arrives.
                        var itemsAtuais = await servico.Listar();

                        // Não possui itens atuais
                        if (!itemsAtuais.Any())
                        {
                            // Sem favoritos encontrados. Se já está configurado o cabeçalho de lista vazia, retorna sem alterar nada
                            if (List != null && List.Header != null && List.Header.GetType() == typeof(WeldeliaHeaderEmpty))
                                return;

                            // Não havia cabeçalho. Escreve nesta tela que não há favoritos
                            List.ItemsSource = null;
                            // Reached when there are no favorites and the header is not already
                            // the empty one, for example the loading header. The items source is
                            // also cleared.
                            List.Header = new WeldeliaHeaderEmpty("SemFavoritos");

                            return;
                        }

                        // Possui itens, remove cabeçalho que informa que não há itens
                        List.Header = null;

                        // Null when the list was just created or had an empty source; the else
                        // branch below then sets the collection directly.
                        var itemSource = List.ItemsSource as ObservableCollection<UsuarioFavoritoModel>;

                        // Se a quantidade de itens no IemsSource for igual a do servidor e todos os itens forem iguais, não atualiza.
                        if (itemSource != null && itemSource.Count > 0 && itemSource.Count == itemsAtuais.Count)
                        {
                            // The collection is replaced only when the counts match but some item
                            // differs. Example: 3 shown and 3 returned, and one has the same Id
                            // but a newer DataAtualizacao; FirstOrDefault finds no exact match, so
                            // the collection is replaced and the loop ends. If all 3 match,
                            // nothing changes.
                            foreach (var item in itemsAtuais)
                            {
                                // Este registro existe no server atual e nos itens da tela, ok, não faz nada e segue para o próximo.
                                // No final ao ver que existe todos, então simplesmente não faz nada...
                                if (itemSource.FirstOrDefault(x => x.Id == item.Id
                                                                    && x.Apagado == item.Apagado
                                                                    && x.DataAtualizacao == item.DataAtualizacao) != null)
                                    continue;

                                // Encontrado um registro que está na tela, mas o server está vindo com valor diferente de registros já postados, atualiza a tela.
                                List.ItemsSource = new ObservableCollection<UsuarioFavoritoModel>(itemsAtuais);

                                // Retorna
                                return;
                            }
                        }
                        else
                        {
                            // Quantidade de itens as vezes vem em quantidades diferentes, ele já atualiza a tela novamente então.
                            List.ItemsSource = new ObservableCollection<UsuarioFavoritoModel>(itemsAtuais);
                        }
                    }
                }
                catch (Exception exception)
                {
                    ErrorHelper.TratarErro(this, "PopulaTela", exception, false);
                }
            });
        }

        /// <summary>
        /// The RefreshCommand of the list and the constructor both call this method; the list
        /// itself changes through the observer callbacks or PopulaTela, not here.
        /// </summary>
        protected async void Atualizar()
        {
            try
            {
                using (var servico = new FavoritoMobileService(App.UnitOfWork))
                    await servico.Sincronizar(true);
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "Atualizar", exception, false);
            }
            finally
            {
                // Ends the pull-to-refresh spinner even when the sync throws.
                if (List != null)
                    List.IsRefreshing = false;
            }
        }

        private void CriarListView()
        {
            // Replacing Content below discards the previous ListView together with its header and
            // items source; callers set a new header or source afterwards.
            List = null;

            //Crio a lista novamente, caso esteja null. Evita NullReferenceException
            List = new ListView {
                IsPullToRefreshEnabled = true,
                HasUnevenRows = false,
                RowHeight = 81,
                SeparatorVisibility = SeparatorVisibility.None
            };

            //Adiciona a lista na view
            Content = List;

            //Adiciona evento de ao clicar no item da lista
            List.RefreshCommand = new Command(Atualizar);
            // A fixed row height of 81 applies because HasUnevenRows is false, and each row is a
            // FavoritoCell, whose messages are handled in OnAppearing.
            List.ItemSelected += ListSelected;

            //Adiciona o template da lista
            List.ItemTemplate = new DataTemplate(typeof(FavoritoCell));
        }

        // Implementação da interface UsuarioFavoritoObserver
        public void UpdateItem(UsuarioFavoritoModel item)
        {
            try
            {
                // Observer calls may come from any thread, so the change is applied on the main
                // thread; the outer catch only covers scheduling.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        var favoritos = List.ItemsSource as ObservableCollection<UsuarioFavoritoModel>;

                        // An empty or missing collection leads to a new list and collection, which
                        // also removes any empty-list header.
                        if (favoritos == null || favoritos.Count == 0)
                        {
                            CriarListView();
                            List.ItemsSource = new ObservableCollection<UsuarioFavoritoModel>();
                            favoritos = List.ItemsSource as ObservableCollection<UsuarioFavoritoModel>;
                        }

                        // Matches by Id. A match is removed, and put back at the same index only
                        // if the new version is not Apagado. An item with no match is added only
                        // if it is not Apagado.
                        var existente = favoritos?.FirstOrDefault(n => n.Id == item.Id);

                        if (existente != null)
                        {
                            int indice = favoritos.IndexOf(existente);

                            favoritos.RemoveAt(indice);

                            if (!item.Apagado)
                                favoritos.Insert(indice, item);
                        }
                        else if(!item.Apagado)
                            favoritos.Add(item);

                        // Example: the list holds Ids 1 and 2, and Id 2 arrives with Apagado set.
                        // It is removed, one item is left, and the list is sorted by Nome. If Id 1
                        // had been the only item, the count would reach 0 and the list would be
                        // rebuilt with the empty header.
                        if (favoritos.Count > 0)
                        {
                            // The sort helper receives the same items ordered by Nome.
                            favoritos.Sort(favoritos.OrderBy(p => p.Nome).ToList());
                        }
                        else
                        {
                            CriarListView();
                            List.Header = new WeldeliaHeaderEmpty("SemFavoritos");
                        }
                    }
                    catch (Exception exception)
                    {
                        ErrorHelper.TratarErro(this, "UpdateItem", exception, false);
                    }
                });
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "UpdateItem", exception, false);
            }
        }

        public void UpdateList(IList<UsuarioFavoritoModel> lista)
        {
            try
            {
                // An empty batch returns before anything is sent to the main thread, so it changes
                // nothing on screen. A null list throws here and goes to the outer catch.
                if (!lista.Any())
                    return;

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        var favoritos = List.ItemsSource as ObservableCollection<UsuarioFavoritoModel>;

                        if (favoritos == null || favoritos.Count == 0)
                        {
                            CriarListView();
                            List.ItemsSource = new ObservableCollection<UsuarioFavoritoModel>();
                            favoritos = List.ItemsSource as ObservableCollection<UsuarioFavoritoModel>;
                        }

                        // Each item follows the same rules as UpdateItem, in order, so when an Id
                        // appears twice in the batch, its later entry wins.
                        foreach (var item in lista)
                        {
                            var existente = favoritos?.FirstOrDefault(n => n.Id == item.Id);

                            if (existente != null)
                            {
                                int indice = favoritos.IndexOf(existente);

                                favoritos.RemoveAt(indice);

                                if (!item.Apagado)
                                    favoritos.Insert(indice, item);
                            }
                            else if(!item.Apagado)
                                favoritos.Add(item);
                        }

                        // The sort and the empty-list check run once, after the whole batch has
                        // been merged.
                        if (favoritos.Count > 0)
                        {
                            favoritos.Sort(favoritos.OrderBy(p => p.Nome).ToList());
                        }
                        else
                        {
                            CriarListView();
                            List.Header = new WeldeliaHeaderEmpty("SemFavoritos");
                        }
                    }
                    catch (Exception exception)
                    {
                        ErrorHelper.TratarErro(this, "UpdateList", exception, false);
                    }
                });
            }
            catch (Exception exception)
            {
                ErrorHelper.TratarErro(this, "UpdateList", exception, false);
            }
        }

    }
}
