/*
 * A Xamarin.Forms list cell that redraws itself from a UsuarioMobileModel each time its
 * BindingContext changes. PopularCell picks one of two layouts: a negative Id turns the cell into
 * a header button, parking the regular child views in VistasOriginais so a later normal item can
 * restore them; otherwise it fills name, location, online state and photo and rebuilds the
 * per-platform context menu. CarregarFoto gets the photo through the IDownloadHelper dependency
 * service, showing a finished file at once or waiting for the download to complete. ExibirPerfil
 * and Button_OnClicked open profile pages, and SelectedItem creates a conversation and navigates
 * to it.
 */
using System;
using Acr.UserDialogs;
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.LocalNotifications;
using Plugin.Media;
using Splat;
using Xamarin.Forms;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.Base;
using Weldelia.Models;
using Weldelia.Mobile.Views.Pages;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace Weldelia.Mobile.Views.ViewContent {
	using System;
	using System.Linq.Expressions;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using Splat;
	using ImageCircle.Forms.Plugin.Abstractions;
	using FFImageLoading.Forms;
	using FFImageLoading.Transformations;
	using Acr.UserDialogs;

	public partial class UsuarioCell : ViewCell
	{
		/// <summary>
		/// Photo value last requested for this cell; PopularCell compares it so rebinding an item
		/// with the same Foto skips a new load, and resets it to null when the item has no photo.
		/// </summary>
		private string FotoAtual { get; set; }

		/// <summary>
		/// Holds the regular children while the header layout is shown; null means the regular
		/// children are in place.
		/// </summary>
		private List<View> VistasOriginais;
				
		public UsuarioCell()
		{
			try
			{
				InitializeComponent();
			}
			catch (Exception ex)
			{
				// A load failure is reported rather than thrown, so the named elements may stay
				// unset and later member access falls into the methods' own catch blocks.
				ErrorHelper.TratarErro(this, "Load", ex);
			}
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			try
			{
				base.OnPropertyChanged(propertyName);

				// Cells are reused by the list, so every new BindingContext repopulates the cell
				// here.
				if (propertyName == "BindingContext")
				{
					PopularCell();
				}
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "OnPropertyChanged", ex);
			}
		}
		
		private void PopularCell()
		{
			try
			{
			    var item = BindingContext as UsuarioMobileModel;
			    // A null context or another model type leaves the cell as it is.
			    if (item == null)
			        return;

			    // A negative Id marks a header entry: for Id -1 and Nome "A" the cell shows only a
			    // button labelled "A" and offers no context actions.
			    if (item.Id < 0)
			    {
			        ContextActions.Clear();

			        var lblCabecalho = new Button()
			        {
			            HorizontalOptions = LayoutOptions.FillAndExpand,
			            VerticalOptions = LayoutOptions.CenterAndExpand,
			            BorderRadius = 5,
			            BackgroundColor = FormatHelper.Style.Colors.SessaoBackground,
			            TextColor = FormatHelper.Style.Colors.SessaoTexto,
			            Text = item.Nome
			        };

			        // Saved only on the first switch, so a second header binding does not
			        // overwrite the saved views with the header button.
			        if (VistasOriginais == null)
			            VistasOriginais = new List<View>(PnlCell.Children);
			        PnlCell.Children.Clear();
			        PnlCell.Children.Add(lblCabecalho);
			        return;
			    }

			    // Coming back from the header layout, the saved children are restored in their
			    // original order before the labels below are written, since LblNome and the other
			    // elements are among them.
			    if (VistasOriginais != null)
			    {
			        PnlCell.Children.Clear();
			        foreach (var vista in VistasOriginais)
			            PnlCell.Children.Add(vista);
			        VistasOriginais = null;
			    }

				// Cleared before adding so repeated bindings don't pile up menu items.
				ContextActions.Clear();

                // The first action runs on iOS and opens the options sheet; the second runs on
                // Android and opens the profile directly.
                Device.OnPlatform(() =>
                {
                    var acaoOpcoes = new MenuItem
                    {
                        Text = FormatHelper.GetString("Opcoes"),
                        Icon = "menu"
                    };

                    acaoOpcoes.SetBinding(MenuItem.CommandParameterProperty, new Binding ("."));

                    acaoOpcoes.Clicked += (sender, e) =>
                    {
                        Button_OnClicked(this, new EventArgs());
                    };

                    ContextActions.Add(acaoOpcoes);

                },
                () =>
                {
                    var acaoExibirPerfil = new MenuItem
                    {
                        Text = FormatHelper.GetString("ExibirPerfil"),
                        Icon = "user_perfil_white"
                    };

                    acaoExibirPerfil.SetBinding(MenuItem.CommandParameterProperty, new Binding(".")); 

                    acaoExibirPerfil.Clicked += (sender, e) =>
                    {
                        // Reads BindingContext at click time, so a reused cell acts on the user it
                        // shows now.
                        var usuario = BindingContext as UsuarioMobileModel;
                        ExibirPerfil(usuario);
                    };

                    ContextActions.Add(acaoExibirPerfil);
                });

			    LblNome.Text = item.Nome;
			    LblLocalizacao.Text = FormatHelper.TraduzirMensagem(item.Localizacao);

			    if (item.OnLine)
			    {
			        LblData.Text = FormatHelper.GetString("OnLine");
			        ImgOnLine.Source = ImageSource.FromFile("circulo_verde");
			    }
			    else
			    {
			        // An offline user without DataAtualizacao gets an empty date text.
			        LblData.Text = !item.DataAtualizacao.HasValue ? string.Empty : FormatHelper.FormatarDataVisto(item.DataAtualizacao.Value);
			        ImgOnLine.Source = ImageSource.FromFile("circulo_cinza");
			    }

				// A photo is only loaded when Foto differs from FotoAtual; rebinding to another
				// item with the same Foto keeps the current image.
				if (string.IsNullOrEmpty(item.Foto))
				{
				    ImgFoto.Source = ImageSource.FromFile("SemFoto_original");
				    FotoAtual = null;
				}
				else if (item.Foto != FotoAtual)
				{
				    FotoAtual = item.Foto;
                    CarregarFoto(item);
				}
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "OnDataBinder", ex);
			}
		}

		private void CarregarFoto(UsuarioMobileModel item)
		{
			try
			{
				if (string.IsNullOrEmpty(item.Foto))
					return;

				GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

				var dependency = DependencyService.Get<IDownloadHelper>();
				// GetDownload returns a helper tied to this file, replacing the service object;
				// the path is built from FotoMobile while the change check above uses Foto.
				dependency = dependency.GetDownload("http://photos.example/small/" + item.FotoMobile);
				// A finished download means the file is local, so it is shown directly on the main
				// thread.
				if (dependency.Status == StatusDownload.Finalizado)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						try
						{
							var novafoto = ImageSource.FromFile(dependency.Uri.AbsolutePath);
							if (ImgFoto.Source != null && ImgFoto.Source.Equals(novafoto))
								return;

							if (novafoto != null)
							{
								ImgFoto.Aspect = Aspect.AspectFill;
								ImgFoto.Source = novafoto;
							}
							else
							{
								// When no image source is produced, the stored file is deleted and
								// CarregarFoto runs again, so the status check decides anew how to
								// get the photo.
								dependency.DeleteImage(dependency.FileName);
								CarregarFoto(item);
							}
						}
						catch (Exception ex)
						{
							ErrorHelper.TratarErro(this, "CarregarFoto", ex);
						}
					});
				}
				else
				{
					// Only a Progress<DownloadBytesProgress> reporter can be subscribed; with any
					// other reporter no completion handler is attached by this call. Each call
					// adds one more handler.
					var progress = dependency.ProgressReporter as Progress<DownloadBytesProgress>;
					if (progress != null)
					    progress.ProgressChanged += (sender, args) =>
						{
							if (args.IsFinished)
							{
								var currentItem = BindingContext as UsuarioMobileModel;
								// Reference comparison with the item captured at call time keeps a
								// reused cell from showing the previous user's photo when a slow
								// download ends.
								if (item == currentItem)
								{
									Device.BeginInvokeOnMainThread(() =>
									{
										try
										{
											var novafoto = ImageSource.FromFile(dependency.Uri.AbsolutePath);
											ImgFoto.Aspect = Aspect.AspectFill;
											if (novafoto != null)
												ImgFoto.Source = novafoto;

											// If the image still has no source after the attempt,
											// the downloaded file is deleted.
											if (ImgFoto.Source == null)
												dependency.DeleteImage(dependency.FileName);
										}
										catch (Exception ex)
										{
											ErrorHelper.TratarErro(this, "CarregarFoto", ex);
										}
									});
								}
							}
						};

					// The handler is attached before starting, and a download already in progress
					// is not restarted.
					if (dependency.Status != StatusDownload.EmAndamento)
						dependency.IniciarDownload();
				}
			}
			catch (Exception)
			{

			}
		}
		
		private void ExibirPerfil(UsuarioMobileModel item)
		{
		    try
		    {
                if (item == null)
		            return;
		        // Localizacao is matched against localized TipoConversa names: Conversa opens
		        // PerfilUsuarioView, Grupo opens PerfilGrupoViewPage, and any other value falls
		        // back to PerfilUsuarioView, each pushed modally with the item Id as Codigo.
		        if (item.Localizacao == FormatHelper.GetString(TipoConversa.Conversa.ToString()))
		        {
		            var page = new PerfilUsuarioView()
		            {
		                BindingContext = new PageItem
		                {
		                    Codigo = item.Id
		                }
		            };
                    Application.Current.MainPage.Navigation.PushModalAsync(page);
		        }
		        else if (item.Localizacao == FormatHelper.GetString(TipoConversa.Grupo.ToString()))
		        {
		            var page = new PerfilGrupoViewPage
		            {
		                BindingContext = new PageItem
		                {
		                    Codigo = item.Id
		                }
		            };
                    Application.Current.MainPage.Navigation.PushModalAsync(page);
                }
		        else
		        {
		            var page = new PerfilUsuarioView
		            {
		                BindingContext = new PageItem
		                {
		                    Codigo = item.Id
		                }
		            };
                    Application.Current.MainPage.Navigation.PushModalAsync(page);
		        }
		    }
		    catch (Exception ex)
		    {
		        ErrorHelper.TratarErro(this, "ExibirPerfil", ex);
		    }
		}

		private void SelectedItem(UsuarioMobileModel usuario)
		{
			try
			{
				// Header entries with a negative Id cannot start a conversation.
				if (usuario.Id < 0)
					return;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        using (var servico = new MensagemMobileService(App.UnitOfWork))
                        {
                            // The conversation is created through the service, the
                            // ConversaViewPage is pushed modally with Tag "usuario", and the page
                            // below is then popped without animation; the service is disposed only
                            // after both navigation steps finish.
                            var conversaCriada = await servico.CriarConversa(usuario);
                            var conversa = conversaCriada;

                            var page = new ConversaViewPage
                            {
                                BindingContext = new PageItem
                                {
                                    Codigo = conversa.Id,
                                    Tag = "usuario",
                                },
                            };

                            await App.Navigation.PushModalAsync(page);
                            await App.Navigation.PopAsync(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.TratarErro(this, "SelectedItem", ex);
                    }
                });
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "ListItemSelected", ex);
			}
		}

		/// <summary>
		/// Builds a one-option action sheet whose entry opens the profile of the item bound at
		/// click time, using a 24x24 icon loaded from resources.
		/// </summary>
		private async void Button_OnClicked(object sender, EventArgs e)
		{
			try
			{
				var item = BindingContext as UsuarioMobileModel;
				if (item == null)
					return;
                ActionSheetConfig config = new ActionSheetConfig()
                    .SetTitle(FormatHelper.GetString("OpcoesDeUsuario"))
                    .SetCancel(FormatHelper.GetString("Cancelar"));

                Action acaologradouro = () =>
				{
				    ExibirPerfil(item);
				};
				var icon = await BitmapLoader.Current.LoadFromResource("user_perfil_black", 24, 24);
				config.Add(FormatHelper.GetString("ExibirPerfil"), acaologradouro, icon);
                UserDialogs.Instance.ActionSheet(config);
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "Button_OnClicked", ex);
			}
		}
	}
}
