/*
 * Shows one chat message in a list and reacts to taps and long presses on the message or on its
 * image panel. A tap opens the attachment: images, videos and YouTube links open in modal pages on
 * iOS or in platform viewers on Android, and documents are downloaded and then opened externally.
 * On Android the message's menu is built as context actions each time the binding context changes,
 * while on iOS a long press shows the same options as an action sheet. Both menus lead to the same
 * copy, forward, share and delete actions, and delete is sent through MessagingCenter with the
 * cell as sender.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Splat;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.Pages;
using Weldelia.Models;
using Xamarin.Forms;


namespace Weldelia.Mobile.Views.ViewContent
{
	public partial class MsgViewCell : NoSelectedViewCell
	{
		/// <summary>
		/// Both the image panel and the whole cell call the same tap handler, so tapping either one
		/// opens the attachment.
		/// </summary>
		public MsgViewCell()
		{
			InitializeComponent();

			PnlImage.SinglePressActivated += (sender, args) =>
			{
				ItemClick();
			};

		    // A long press on the image panel goes to HandleLongPress, unlike a long press
		    // elsewhere on the cell, which goes to ItemLongClick below.
		    PnlImage.LongPressActivated += (sender, args) =>
		    {
		        HandleLongPress();
		    };

			SinglePressActivated += (sender, args) =>
			{
				ItemClick();
			};

			LongPressActivated += (sender, args) =>
			{
                ItemLongClick();
			};
			
		}

		/// <summary>
		/// Only Android gets context actions here; iOS users get the equivalent action sheet from
		/// ItemLongClick. The binding context can change on the same cell, so clearing first keeps
		/// entries from a previous message from piling up.
		/// </summary>
		private void ConfiguraMenu(MensagemMobileModel item)
		{
			ContextActions.Clear();

            if (Device.OS == TargetPlatform.Android)
            {
                if (item.IsTexto)
                {
                    var mnuClip = new MenuItem
                        {
                            Text = FormatHelper.GetString("Copiar"),
                            Icon = "copy"
                        };
                    // The click handler reads the message from the menu item's own binding context
                    // instead of the captured item.
                    mnuClip.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    mnuClip.Clicked += (sender, e) =>
                    {
                        var item2 = (sender as MenuItem)?.BindingContext as MensagemMobileModel;
                        DependencyService.Get<IClipBoard>().SetTextToClipBoard(item2?.Texto);
                    };
                    ContextActions.Add(mnuClip);
                }

                var mnuEncaminhar = new MenuItem
                    {
                        Text = FormatHelper.GetString("Encaminhar"),
                        Icon = "forward"
                    };
                mnuEncaminhar.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                mnuEncaminhar.Clicked += (sender, e) => Encaminhar();
                ContextActions.Add(mnuEncaminhar);

                // Share is offered only for messages with an attachment; Compartilhar downloads
                // the file first if it is not already local.
                if (item.IsAnexo)
                {
                    var mnuEncaminharAnexo = new MenuItem
                    {
                        Text = FormatHelper.GetString("Compartilhar"),
                        Icon = "share"
                    };
                    mnuEncaminharAnexo.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    mnuEncaminharAnexo.Clicked += (sender, e) => Compartilhar();
                    ContextActions.Add(mnuEncaminharAnexo);
                }

				var mnuApagar = new MenuItem
				{
					Text = FormatHelper.GetString("Apagar"),
					Icon = "delete",
					IsDestructive = true
				};
				mnuApagar.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
				// Delete is not carried out here. Subscribers to "Apagar" receive the cell as
				// sender and can read the message from its binding context.
				mnuApagar.Clicked += (sender, e) => MessagingCenter.Send(this, "Apagar");
				ContextActions.Add(mnuApagar);
			}
		}

		/// <summary>
		/// Any binding context that is not a message, including null, returns early and leaves the
		/// previous menu in place. Errors are logged through ErrorHelper and not rethrown.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			try
			{
				base.OnBindingContextChanged();

				var item = BindingContext as MensagemMobileModel;

				if (item == null)
					return;

				ConfiguraMenu(item);
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "OnBindingContextChanged", ex, false);
			}
		}

		private async void ItemClick()
		{
			try
			{
				var item = BindingContext as MensagemMobileModel;

				if (item == null)
					return;

			    // Attachment types without a case, such as None, match nothing, so the tap does
			    // nothing.
			    switch (item.Anexo.TipoAnexo)
			    {
			        case TipoAnexo.Imagem:
			            // The first action runs on iOS and pushes a modal viewer identified by the
			            // attachment id. The second runs on Android and passes the attachment path
			            // to the platform service.
			            Device.OnPlatform(async () =>
			            {
			                var imagePage = new ImageViewPage
			                {
			                    BindingContext = new PageItem {Codigo = item.AnexoId}
			                };
			                await App.Navigation.PushModalAsync(imagePage);
			            }, () =>
			            {
			                App.WeldeliaService.ShowImageView(item.Anexo.Path);

			            });
			            break;
			        case TipoAnexo.Video:
			            Device.OnPlatform(async () =>
			            {
			                var videoPage = new VideoViewPage
			                {
			                    BindingContext = new PageItem {Codigo = item.AnexoId}
			                };
			                await App.Navigation.PushModalAsync(videoPage);
			            }, () =>
			            {
			                App.WeldeliaService.ShowVideoPlayer(item.Anexo.Path);
			            });
			            break;
			        case TipoAnexo.YouTubeVideo:
			            Device.OnPlatform(async () =>
			            {
							var videoPage = new YouTubeViewPage
			                {
			                    BindingContext = new PageItem {Codigo = item.AnexoId}
			                };
			                await App.Navigation.PushModalAsync(videoPage);
			            }, () =>
			            {
							App.WeldeliaService.ShowYoutubePlayer(item.Anexo.Path);
			            });
			            break;
			        case TipoAnexo.Pdf:
			        case TipoAnexo.Documento:
			        case TipoAnexo.Xls:
			        case TipoAnexo.Xml:
			        case TipoAnexo.Ofx:
			            // Each tap gets a new downloader instance. If Status already reads
			            // Finalizado after Construir, the file opens at once without any download.
			            var download = DependencyService.Get<IDownloadHelper>(DependencyFetchTarget.NewInstance);
			            download.Construir(item.Anexo.Path, TipoRepositorio.Doc);
			            var helper = DependencyService.Get<IPathService>(DependencyFetchTarget.NewInstance);

			            if (download.Status == StatusDownload.Finalizado)
			            {
			                helper.OpenFileExternally(download.Uri.AbsolutePath);
			            }
			            else
			            {
			                UserDialogs.Instance.ShowLoading("Baixando Arquivo");
			                try
			                {
			                    try
			                    {
			                        // Polls the status every 300 ms until the download is
			                        // Finalizado or Cancelado, with no timeout. For example, a
			                        // download that finishes after 1 second is seen on the fourth
			                        // check, at about 1200 ms.
			                        download.IniciarDownload();
			                        await Task.Delay(300);
			                        while (download.Status != StatusDownload.Finalizado && download.Status != StatusDownload.Cancelado)
			                        {
			                            await Task.Delay(300);
			                        }
			                        if (download.Status == StatusDownload.Cancelado)
			                        {
			                            UserDialogs.Instance.HideLoading();
			                            await UserDialogs.Instance.AlertAsync("Erro ao baixar arquivo");
			                        }
			                        else
			                        {
			                            helper.OpenFileExternally(download.Uri.AbsolutePath);
			                        }
			                    }
			                    catch (Exception ex)
			                    {
			                        ErrorHelper.TratarErro(this, "Download", ex, false);
			                    }
			                }
			                finally 
			                {
			                    UserDialogs.Instance.HideLoading();
			                }
			            }
			            break;
			    }
			    

			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "ItemClick", ex, false);
			}
		}

		/// <summary>
		/// Only iOS gets this action sheet, because Android already has context actions. Messages
		/// whose own status is Apagada get no menu.
		/// </summary>
		private async void ItemLongClick()
		{
			try
			{
				var item = BindingContext as MensagemMobileModel;

				if (item == null)
					return;

				if ((item.MeuStatus == TipoMensagemStatus.Apagada) || (Device.OS != TargetPlatform.iOS))
					return;

				var lsOptions = new ActionSheetConfig();
				lsOptions.SetCancel(FormatHelper.GetString("Cancelar"));

			    // Each option awaits a 48x48 icon from resources, so the sheet appears only after
			    // all icons have loaded. Options follow the Android menu order: copy (text only),
			    // forward, share (attachment only), delete.
			    if (item.IsTexto)
			        lsOptions.Add(FormatHelper.GetString("Copiar"), () =>
			        {
			            DependencyService.Get<IClipBoard>().SetTextToClipBoard(item.Texto);
			        }, await BitmapLoader.Current.LoadFromResource("copy", 48, 48));

                lsOptions.Add(FormatHelper.GetString("Encaminhar"), Encaminhar, await BitmapLoader.Current.LoadFromResource("forward", 48, 48));

				if (item.IsAnexo)
					lsOptions.Add(FormatHelper.GetString("Compartilhar"), Compartilhar, await BitmapLoader.Current.LoadFromResource("share", 48, 48));

				lsOptions.Add(FormatHelper.GetString("Apagar"), () => MessagingCenter.Send(this, "Apagar"), await BitmapLoader.Current.LoadFromResource("delete", 48, 48));

				UserDialogs.Instance.ActionSheet(lsOptions);
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "ItemLongClick", ex, false);
			}
		}

		/// <summary>
		/// Chooses the download repository by attachment type: Large for images, Videos for video
		/// and Doc for documents. It then shares the local path, using the same 300 ms polling as
		/// ItemClick. Messages with no attachment, or with type None, return before any download
		/// starts.
		/// </summary>
		private async void Compartilhar()
		{
			try
			{
				var item = BindingContext as MensagemMobileModel;

				if ((item.Anexo == null) || (item.Anexo.TipoAnexo == TipoAnexo.None))
					return;

                string path = null;
                var download = DependencyService.Get<IDownloadHelper>(DependencyFetchTarget.NewInstance);
			    var helper = DependencyService.Get<IPathService>(DependencyFetchTarget.NewInstance);

                switch (item.Anexo.TipoAnexo)
                {
                    case TipoAnexo.Imagem:
                        download.Construir(item.Anexo.Path, TipoRepositorio.Large);
                        break;
			        case TipoAnexo.Video:
			            download.Construir(item.Anexo.Path, TipoRepositorio.Videos);
                        break;
			        case TipoAnexo.Pdf:
			        case TipoAnexo.Documento:
			        case TipoAnexo.Xls:
			        case TipoAnexo.Xml:
			        case TipoAnexo.Ofx:
			            download.Construir(item.Anexo.Path, TipoRepositorio.Doc);
                        break;
			        case TipoAnexo.None:
			        default:
			            break;
			    }

                if (download.Status == StatusDownload.Finalizado)
                {
                    path = download.Uri.AbsolutePath;
			        helper.ShareFile(path, null);
			    }
			    else
			    {
			        UserDialogs.Instance.ShowLoading("Baixando Arquivo");
			        download.IniciarDownload();
			        await Task.Delay(300);
			        while (download.Status != StatusDownload.Finalizado && download.Status != StatusDownload.Cancelado)
			        {
			            await Task.Delay(300);
			        }
			        if (download.Status == StatusDownload.Cancelado)
			        {
			            UserDialogs.Instance.HideLoading();
			            await UserDialogs.Instance.AlertAsync("Erro ao baixar arquivo");
			        }
			        else
			        {
			            path = download.Uri.AbsolutePath;
			            helper.ShareFile(path, null);
			        }
			    }

            }
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "Encaminhar", ex, false);
			}
			finally
			{
			    UserDialogs.Instance.HideLoading();
			}
		}

		/// <summary>
		/// Opens the forward page modally for the current message; any navigation error is logged
		/// instead of thrown.
		/// </summary>
		private async void Encaminhar()
		{
			try
			{
				var page = new EncaminharViewPage(BindingContext as MensagemMobileModel);
    		await	App.Navigation.PushModalAsync(page);
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "Encaminhar", ex, false);
			}
		}
	}
}
