/*
 * Renders one post in a list and turns taps on it into navigation. The constructor wires the
 * gestures. A tap on the image panel runs ItemClick. The like and dislike panels take their
 * commands from the bound item. The comment button runs BtnComentarioOnClicked. ItemClick picks a
 * target from the post's attachment type and action type: an external link, a platform-specific
 * media viewer, or the post detail page. Every handler passes exceptions to ErrorHelper.TratarErro
 * instead of letting them escape.
 */
using System;
using Xamarin.Forms;

namespace Weldelia.Mobile.Views.ViewContent
{
	public partial class PublicacaoCell : ViewCell
    {
        private MobileModels.PublicacaoMobileModel _registroAnterior;

		public PublicacaoCell ()
        {
            // This must run before the gesture setup, because PnlImage, PnlLike, PnlNoLike and
            // BtnComentario come from the XAML and are null until it has run.
            InitializeComponent ();

		    try
		    {
                #region Gestos

                // The image tap uses a fixed command that calls ItemClick, so the cell itself
                // handles the tap rather than the bound item.
                var tapGestureRecognizerPnlImage = new TapGestureRecognizer
                {
                    Command = new Command(ItemClick)
                };
                PnlImage.GestureRecognizers.Add(tapGestureRecognizerPnlImage);

                var tapGestureRecognizerLikeContador = new TapGestureRecognizer();
                // The binding path is resolved against the recognizer's inherited binding context,
                // which is the post bound to the cell, so the item decides what a like does; an
                // item without LikeCommand leaves the tap with no command.
                tapGestureRecognizerLikeContador.SetBinding(TapGestureRecognizer.CommandProperty, "LikeCommand");
                PnlLike.GestureRecognizers.Add(tapGestureRecognizerLikeContador);

                var tapGestureRecognizerNoLikeContador = new TapGestureRecognizer();
                tapGestureRecognizerNoLikeContador.SetBinding(TapGestureRecognizer.CommandProperty, "NoLikeCommand");
                PnlNoLike.GestureRecognizers.Add(tapGestureRecognizerNoLikeContador);

                BtnComentario.Clicked += BtnComentarioOnClicked;

                #endregion
            }
		    catch (Exception ex)
		    {
                // Wiring failures are reported here instead of propagating, so a broken cell is
                // still created rather than breaking the whole list.
                Helpers.ErrorHelper.TratarErro(this, "Load", ex, false);
            }
        }

        private async void ItemClick()
        {
            try
            {
                // The as-cast gives null when the context is missing or of another type, and in
                // that case the tap does nothing.
                MobileModels.PublicacaoMobileModel pub = BindingContext as MobileModels.PublicacaoMobileModel;

                if (pub != null)
                {
                    // The outer switch picks by attachment type and the inner one by action type;
                    // combinations without a case, such as an image with an action not listed,
                    // fall through and the tap does nothing.
                    switch (pub.Anexo.TipoAnexo)
                    {
                        case Models.TipoAnexo.Imagem:

                            switch (pub.TipoAcao)
                            {
                                case Models.TipoAcao.AbrirLink:

                                    // Acao is parsed as an absolute URI; a malformed value throws
                                    // here and ends up in the catch below.
                                    Device.OpenUri(new Uri(pub.Acao));

                                    break;

                                case Models.TipoAcao.AbrirModal:

                                    // Device.OnPlatform runs its first action on iOS and its
                                    // second on Android, so iOS gets an in-app modal page while
                                    // Android hands the file path to the platform service.
                                    Device.OnPlatform(async () =>
                                    {
                                        Weldelia.Mobile.Views.Pages.ImageViewPage imgPublicacao = new Pages.ImageViewPage();

                                        // The viewer pages get the attachment id (AnexoId),
                                        // whereas the detail page gets the post id.
                                        imgPublicacao.BindingContext = new Views.Base.PageItem
                                        {
                                            Codigo = pub.AnexoId
                                        };

                                        await App.Navigation.PushModalAsync(imgPublicacao);
                                    },
                                    () =>
                                    {
                                        App.WeldeliaService.ShowImageView(pub.Anexo.Path);
                                    });
                                    break;

                                case Models.TipoAcao.Nenhuma:
                                    Weldelia.Mobile.Views.Pages.PublicacaoViewPage pubPageDefault = new Pages.PublicacaoViewPage();
                                    pubPageDefault.BindingContext = new Views.Base.PageItem
                                    {
                                        Codigo = pub.Id
                                    };
                                    // The detail page is pushed onto the navigation stack with
                                    // animation, not shown modally, so the user returns with the
                                    // normal back action.
                                    await App.Navigation.PushAsync(pubPageDefault, true);
                                    break;
                            }

                            break;

                        // Video has no AbrirLink case, so a video post whose action is a link does
                        // nothing on tap.
                        case Models.TipoAnexo.Video:

                            switch (pub.TipoAcao)
                            {
                                case Models.TipoAcao.AbrirModal:

                                    Device.OnPlatform(async () =>
                                    {
                                        Weldelia.Mobile.Views.Pages.VideoViewPage vidView = new Pages.VideoViewPage();

                                        vidView.BindingContext = new Views.Base.PageItem
                                        {
                                            Codigo = pub.AnexoId
                                        };

                                        await App.Navigation.PushModalAsync(vidView);
                                    },
                                    () =>
                                    {
                                        App.WeldeliaService.ShowVideoPlayer(pub.Anexo.Path);
                                    });

                                    break;

                                case Models.TipoAcao.Nenhuma:
                                    Weldelia.Mobile.Views.Pages.PublicacaoViewPage pubPageModalDefault = new Pages.PublicacaoViewPage();
                                    pubPageModalDefault.BindingContext = new Views.Base.PageItem
                                    {
                                        Codigo = pub.Id
                                    };
                                    await App.Navigation.PushAsync(pubPageModalDefault, true);
                                    break;
                            }

                            break;

                        // YouTube attachments follow the same pattern as video: a modal or
                        // platform player for AbrirModal, the detail page for Nenhuma.
                        case Models.TipoAnexo.Youtube:
                            switch (pub.TipoAcao)
                            {
                                case Models.TipoAcao.AbrirModal:

                                    Device.OnPlatform(async () =>
                                    {
                                        Weldelia.Mobile.Views.Pages.YouTubeViewPage vidView = new Pages.YouTubeViewPage();

                                        vidView.BindingContext = new Views.Base.PageItem
                                        {
                                            Codigo = pub.AnexoId
                                        };

                                        await App.Navigation.PushModalAsync(vidView);
                                    },
                                    () =>
                                    {
                                        App.WeldeliaService.ShowYoutubePlayer(pub.Anexo.Path);
                                    });

                                    break;

                                case Models.TipoAcao.Nenhuma:
                                    Weldelia.Mobile.Views.Pages.PublicacaoViewPage pubPageModalDefault = new Pages.PublicacaoViewPage();
                                    pubPageModalDefault.BindingContext = new Views.Base.PageItem
                                    {
                                        Codigo = pub.Id
                                    };
                                    await App.Navigation.PushAsync(pubPageModalDefault, true);
                                    break;
                            }
                            break;

                        // A post without an attachment can only open its link or its detail page;
                        // with AbrirModal there is nothing to show, so the tap does nothing.
                        case Models.TipoAnexo.Nenhum:

                            switch (pub.TipoAcao)
                            {
                                case Models.TipoAcao.AbrirLink:

                                    Device.OpenUri(new Uri(pub.Acao));

                                    break;

                                case Models.TipoAcao.Nenhuma:
                                    Weldelia.Mobile.Views.Pages.PublicacaoViewPage pubPage = new Pages.PublicacaoViewPage();

                                    pubPage.BindingContext = new Views.Base.PageItem
                                    {
                                        Codigo = pub.Id
                                    };
                                    await App.Navigation.PushAsync(pubPage, animated: true);
                                    break;
                            }

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.ErrorHelper.TratarErro(this, "ItemClick", ex, false);
            }
        }

        /// <summary>
        /// Chooses between the comments and the reaction list. When comments are allowed, it opens
        /// the post page, which shows them. Otherwise it opens the list of who reacted, but only if
        /// there is at least one reaction.
        /// </summary>
        private async void BtnComentarioOnClicked(object sender, EventArgs eventArgs)
        {
            try
            {
                // Unlike ItemClick, this has no null check, so a missing context fails on the next
                // line and is handled by the catch.
                MobileModels.PublicacaoMobileModel pubCom = BindingContext as MobileModels.PublicacaoMobileModel;

                if (pubCom.PermiteComentario)
                {
                    //Abrir lista de comentarios
                    Weldelia.Mobile.Views.Pages.PublicacaoViewPage pubCometarios = new Pages.PublicacaoViewPage();

                    pubCometarios.BindingContext = new Views.Base.PageItem
                    {
                        Codigo = pubCom.Id
                    };
                    await App.Navigation.PushAsync(pubCometarios, true);
                }
                else
                {
                    //Abrir a tela de usuario
                    if (pubCom.TotalGostei > 0 || pubCom.TotalNaoGostei > 0)
                    {
                        // Example: TotalGostei 0 and TotalNaoGostei 3 pass the check and open this
                        // page, while 0 and 0 leave the button without effect.
                        Weldelia.Mobile.Views.Pages.PublicacaoGosteiViewPage pubgostei = new Weldelia.Mobile.Views.Pages.PublicacaoGosteiViewPage();

                        pubgostei.BindingContext = new Views.Base.PageItem
                        {
                            Codigo = pubCom.Id
                        };
                        // This page is shown modally, unlike the comments page, which is pushed
                        // onto the stack.
                        await App.Navigation.PushModalAsync(pubgostei);
                    }
                }
            }
            catch (Exception ex)
            {
                // The method name is passed as a label, so the reported error shows which handler
                // failed.
                Helpers.ErrorHelper.TratarErro(this, "BtnComentarioOnClicked", ex, false);
            }
        }
	}
}
