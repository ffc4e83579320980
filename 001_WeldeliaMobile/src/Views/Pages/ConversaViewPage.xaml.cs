/*
 * Code-behind for a conversation screen that shows messages grouped in a list, with a text box, an
 * attachment button and a send button bound to view-model commands. When the list shrinks, the
 * list handlers scroll to the newest message. When the oldest message appears, they start a 250 ms
 * timer that asks the view model for older history. The shared flag carregando is set while the
 * list loads, scrolls or fetches history, and it stops ItemAppearing from starting that timer.
 * While the page is visible it handles "Apagar" messages from message cells. It also resizes the
 * text box to fit whichever buttons are shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DLToolkit.PageFactory;
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.Media.Abstractions;
using Syncfusion.Data.Extensions;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Resources;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Mobile.Views.ViewModels;
using XLabs.Ioc;
using XLabs.Platform.Device;
using Weldelia.Models;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class ConversaViewPage : KeyboardResizingAwareContentPage, IBasePage<ConversaPageViewModel>
    {
        /// <summary>
        /// Last measured list height; 0 means the list has not been measured yet.
        /// </summary>
        private double alturaLista = 0;
        /// <summary>
        /// Group and item indices of the oldest message at the moment the history timer was
        /// started.
        /// </summary>
        private int indexGrupo, indexItem;
        /// <summary>
        /// True during the first load, during programmatic scrolls and during history fetches;
        /// while it is true, ItemAppearing does not start a history fetch.
        /// </summary>
        private bool carregando;        

        public ConversaViewPage()
        {
            this.InitializeComponent();

            // Starts in loading state, so history is not fetched until the newest message has
            // appeared once.
            carregando = true;

            try
            {
                var btnAnexo = new TapGestureRecognizer();
                // Command bindings resolve against the page's BindingContext, the view model.
                btnAnexo.SetBinding(TapGestureRecognizer.CommandProperty, "AnexoCommand");
                BtnAnexo.GestureRecognizers.Add(btnAnexo);

                var tapDestinatario = new TapGestureRecognizer();
                tapDestinatario.SetBinding(TapGestureRecognizer.CommandProperty, "PerfilCommand");
                // The profile command gets the view model's Conversa as its parameter.
                tapDestinatario.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Conversa");
                ImgFoto.GestureRecognizers.Add(tapDestinatario);

                var btnEnviar = new TapGestureRecognizer();
                btnEnviar.SetBinding(TapGestureRecognizer.CommandProperty, "EnviarCommand");
                BtnEnviar.GestureRecognizers.Add(btnEnviar);


                List.SizeChanged += (sender, args) =>
                {
                    try
                    {
                        // A first measurement or a growing list only records the height; only a
                        // shrink scrolls to the end. Example: 600 then 350 scrolls, and 350 then
                        // 600 only records 600.
                        if (alturaLista == 0 || List?.Height > alturaLista)
                        {
                            alturaLista = List.Height;
                            return;
                        }
                        alturaLista = List.Height;

                        var model = this.GetPageModel();
                        if (model?.Items == null) return;

                        Grouping<string, MensagemMobileModel> grupo;
                        // Scroll target is the group holding UltimaMensagem, or the last group if
                        // that is null or not found, and the newest message of that group by
                        // DataCriacao.
                        if (model.UltimaMensagem == null)
                            grupo = model.Items.Last();
                        else
                            grupo = model.Items.FirstOrDefault(p => p.Contains(model.UltimaMensagem)) ??
                                    model.Items.Last();
                        var item = grupo.OrderByDescending(p => p.DataCriacao).FirstOrDefault();
                        ScrollDown(new MensagemScrollEventArgs { Grupo = grupo, Item = item });
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.TratarErro(this, "List.SizeChanged", ex, false);
                    }
                };

                // Timer of 250 ms whose callback is BuscarHistorico; ItemAppearing starts and
                // stops it.
                TimerHistorico = new WeldeliaTimer(TimeSpan.FromMilliseconds(250), BuscarHistorico);

                // Clearing the selection leaves no message highlighted after a tap.
                List.ItemSelected += (sender, args) => { List.SelectedItem = null; };
                List.ItemAppearing += (sender, e) =>
                {
                    try
                    {
                        // Expects the grouped observable collection; any other source gives null
                        // here, and the exception is caught below.
                        var listagem = List.ItemsSource as
                                       ObservableCollection<Grouping<string, MensagemMobileModel>>;
                        if (!listagem.Any()) return;
                        // IndexOf gives -1 when no group holds the item, and indexing with -1
                        // throws into the catch.
                        var grupo = listagem.IndexOf(listagem.FirstOrDefault(p => p.Contains(e.Item)));
                        var item = listagem[grupo].IndexOf(e.Item);
                        #region Atualizar Histórico

                        // While the list first fills, the loading state ends only when the newest
                        // message of the last group appears.
                        if (List?.Header == null || carregando) //primeira vez da lista
                        {
                            //posição da última mesagem
                            if (e.Item != null &&
                                e.Item == listagem.Last().OrderByDescending(p => p.DataCriacao).FirstOrDefault())
                                carregando = false;
                            return;
                        }


                        // The oldest message of the first group appearing means the top of the
                        // list was reached, so the position is remembered and the timer starts.
                        if (e.Item != null &&
                            e.Item == listagem.First().OrderBy(p => p.DataCriacao).FirstOrDefault())
                        {
                            //first index item
                            indexGrupo = grupo;
                            indexItem = item;
                            TimerHistorico.Start();

                        }
                        else if (e.Item is MensagemMobileModel && indexGrupo >= grupo && indexItem > item)
                        {
                            // A message that appears at a group index not above the remembered one
                            // and an item index below it stops the pending fetch.
                            TimerHistorico.Stop();
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.TratarErro(this, "List.ItemAppearing", ex, false);
                    }
                };
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex, false);
            }
        }

        protected WeldeliaTimer TimerHistorico { get; set; }

        /// <summary>
        /// Stops the timer so a single fetch runs, and sets carregando so that messages appearing
        /// as history is inserted do not start another fetch; OnScrollUp clears the flag.
        /// </summary>
        private void BuscarHistorico()
        {
            try
            {
                TimerHistorico.Stop();
                carregando = true;
                var model = this.GetPageModel();
                model.BuscarHistorico();
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "BuscarHistorico", ex, false);
            }
        }

        /// <summary>
        /// Hooks the view model's scroll events and sizes the text box each time the binding
        /// context is set.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                var model = this.GetPageModel();
                if (model == null) return;

                model.ScrollDown += ScrollDown;
                model.ScrollUp += OnScrollUp;

                // Empty text gives the width used when the box is empty.
                TxtMensagem_OnTextChanged(TxtMensagem, new TextChangedEventArgs(string.Empty, string.Empty));

                model.PropertyChanged += (sender, args) =>
                    {
                        // Showing or hiding the attachment button changes the space it takes, so
                        // the width is recalculated.
                        if (args.PropertyName == "AnexoEnable")
                            TxtMensagem_OnTextChanged(TxtMensagem, new TextChangedEventArgs(string.Empty, string.Empty));
                    };
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnBindingContextChanged", ex, false);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                var model = this.GetPageModel();
                // Marks this conversation as the one open; OnDisappearing clears it.
                if (model?.Conversa != null) MensagemMobileService.ConversaAtiva = model.Conversa;

                // Both cell types publish "Apagar" with themselves as sender, and RemoverMensagem
                // reads the message from the sender's BindingContext.
                MessagingCenter.Subscribe<MsgViewCell>(this, "Apagar", RemoverMensagem);
                MessagingCenter.Subscribe<ReceivedMsg>(this, "Apagar", RemoverMensagem);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnAppearing", ex, false);
            }
        }

        protected override void OnDisappearing()
        {
            // Disables the keyboard, clears the active conversation and drops the subscriptions
            // before the base call.
            TxtMensagem.KeyboardDisable();
            MensagemMobileService.ConversaAtiva = null;
            MessagingCenter.Unsubscribe<MsgViewCell>(this, "Apagar");
            MessagingCenter.Unsubscribe<ReceivedMsg>(this, "Apagar");
            base.OnDisappearing();
        }

        /// <summary>
        /// Runs VoltarCommand with true and still returns the base result, so default back handling
        /// also runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                var model = this.GetPageModel();
                model?.VoltarCommand.Execute(true);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnBackButtonPressed", ex, false);
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Ignores senders whose context is not a message; on Yes it marks the message Removida
        /// locally before awaiting the service removal.
        /// </summary>
        private void RemoverMensagem(BindableObject send)
        {
            try
            {
                var mensagem = send.BindingContext as MensagemMobileModel;
                if (mensagem != null)
                    UserDialogs.Instance.Confirm(new ConfirmConfig
                    {
                        Title = FormatHelper.GetString("RemoverMensagemTitulo"),
                        Message = FormatHelper.GetString("RemoverMensagemTexto"),
                        OkText = FormatHelper.GetString("Sim"),
                        CancelText = FormatHelper.GetString("Nao"),
                        OnConfirm = async r =>
                        {
                            if (r)
                            {
                                mensagem.MeuStatus = TipoMensagemStatus.Removida;
                                await new MensagemMobileService(App.UnitOfWork).RemoverMensagem(mensagem);
                            }
                        }
                    });
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "RemoverMensagem", ex, false);
            }
        }

        /// <summary>
        /// The first action is for iOS and the second for Android. Both set carregando so that the
        /// scroll cannot start a history fetch, and the flag is cleared later when ItemAppearing
        /// sees the newest message.
        /// </summary>
        private void ScrollDown(MensagemScrollEventArgs e)
        {
            Device.OnPlatform(() =>
            {
                carregando = true;
                // The iOS branch waits on a background task, then moves the scroll to the main
                // thread, because ScrollTo must run on the UI thread.
                Task.Factory.StartNew(async () =>
                {
                    await Task.Delay(carregando ? 250 : 50);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // End puts the target message at the bottom of the view.
                            List.ScrollTo(e.Item, e.Grupo, ScrollToPosition.End, false);
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.TratarErro(this, "ScrollDown", ex, false);
                        }
                    });
                });
            }, () =>
            {
                carregando = true;
                // The Android branch posts the scroll to the main thread with no delay.
                Task.Factory.StartNew(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            List.ScrollTo(e.Item, e.Grupo, ScrollToPosition.End, false);
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.TratarErro(this, "ScrollDown", ex, false);
                        }
                    });
                });
            });
        }

        /// <summary>
        /// Runs after history is inserted and keeps the reader at the message that was on top
        /// before the insert; clearing carregando lets a later scroll to the top fetch again.
        /// </summary>
        private void OnScrollUp(MensagemScrollEventArgs e)
        {
            Device.OnPlatform(() =>
            {
                Task.Factory.StartNew(async () =>
                {
                    await Task.Delay(50);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // On iOS the previous top message is placed at the top of the view.
                            List.ScrollTo(e.Item, e.Grupo, ScrollToPosition.Start, false);
                            carregando =false;
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.TratarErro(this, "esqueci_Clicked", ex, false);
                        }
                    });
                });
            }, () =>
            {
                Task.Factory.StartNew(() =>
                {
                    // On Android the scroll goes one message earlier. Example: position 3 becomes
                    // 2, and position 0 in group 2 moves to the last message of group 1.
                    var pos = e.Grupo.IndexOf(e.Item);
                    if (pos > 0)
                        pos -= 1;
                    else
                    {
                        e.Grupo = this.GetPageModel().Items[this.GetPageModel().Items.IndexOf(e.Grupo) - 1];
                        pos = e.Grupo.Count - 1;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            List.ScrollTo(e.Grupo[pos], e.Grupo, ScrollToPosition.MakeVisible, false);
                            carregando = false;
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.TratarErro(this, "esqueci_Clicked", ex, false);
                        }
                    });
                });
            });
        }


        /// <summary>
        /// Routes the on-screen back button through the same logic as the hardware back button.
        /// </summary>
        private void BtnVoltar_OnClicked(object sender, EventArgs e)
        {
            OnBackButtonPressed();
        }

        /// <summary>
        /// Width equals screen width minus the space for buttons. Android divides by the display
        /// scale. With text, attachments reserve 90 on iOS and 106 elsewhere, and no attachments
        /// reserve 58. With empty text the values are 50, 58 and 20. Example: Android, 1080 at
        /// scale 3 gives 360, and with text and attachments 360 - 106 = 254.
        /// </summary>
        private void TxtMensagem_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var iDevice = Resolver.Resolve<IDevice>();
                IDisplay screen = iDevice.Display;
                var tela = Device.OS == TargetPlatform.Android
                    ? App.ScreenWidth/screen.Scale
                    : App.ScreenWidth;

                if (!string.IsNullOrEmpty(e.NewTextValue))
                    TxtMensagem.WidthRequest = tela -
                                               (this.GetPageModel().AnexoEnable
                                                   ? (Device.OS == TargetPlatform.iOS
                                                       ? 90
                                                       : 106)
                                                   : 58);
                else
                    TxtMensagem.WidthRequest = tela -
                                               (this.GetPageModel().AnexoEnable
                                                   ? (Device.OS == TargetPlatform.iOS
                                                       ? 50
                                                       : 58)
                                                   : 20);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "TxtMensagem_OnTextChanged", ex, false);
            }
        }
    }
}
