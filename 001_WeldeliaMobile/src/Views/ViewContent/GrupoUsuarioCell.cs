/*
 * Renders a group member row from a UsuarioMobileModel, or a section header when the bound item's
 * Id is negative. The constructor adds one context action for the current platform and copies it
 * into Acoes so it can be restored after a header row empties ContextActions. Each BindingContext
 * change reaches PopularCell through OnPropertyChanged, which fills name, location, online state
 * and photo. The photo is fetched through the download helper only when its value differs from
 * FotoAtual. Both action paths end in ExibirPerfil, which opens the profile page modally.
 */
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Splat;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace Weldelia.Mobile.Views.ViewContent
{
    public partial class GrupoUsuarioCell : ViewCell
    {
        /// <summary>
        /// Exceptions here are handed to ErrorHelper rather than thrown to the list that creates
        /// the cell.
        /// </summary>
        public GrupoUsuarioCell()
		{
		    try
		    {
		        InitializeComponent();

                // Device.OnPlatform runs only the delegate for the current platform; on any other
                // platform no action is added and Acoes ends up empty.
                Device.OnPlatform(iOS: () =>
                {
                    var menuItem = new MenuItem() { Text = FormatHelper.GetString("Opcoes"), Icon = new FileImageSource { File = "menu" } };
                    menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    // On iOS the action opens the sheet built in Button_OnClicked instead of going
                    // straight to the profile.
                    menuItem.Clicked += (sender, e) => Button_OnClicked(this, new EventArgs());
                    ContextActions.Add(menuItem);
                },
                Android: () =>
                {
                    var menuItem = new MenuItem() { Text = FormatHelper.GetString("ExibirPerfil"), Icon = new FileImageSource { File = "user_perfil_white" } };
                    menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    menuItem.Clicked += (sender, e) =>
                    {
                        var item = BindingContext as UsuarioMobileModel;
                        ExibirPerfil(item);
                    };
                    ContextActions.Add(menuItem);
                });
		        
                // A copy is needed because ContextActions itself is emptied for header rows;
                // PopularCell re-adds these same MenuItem instances when the cell shows a member
                // again.
                Acoes = ContextActions.ToList();
            }
            catch (Exception ex)
		    {
		        ErrorHelper.TratarErro(this, "Load", ex);
		    }	      	         
		}

        /// <summary>
        /// Name of the photo last requested for ImgFoto, letting PopularCell skip a reload when
        /// rebinding brings the same photo.
        /// </summary>
        private string FotoAtual { get; set; }

        /// <summary>
        /// The member row's actions, given back when a recycled header cell shows a member again.
        /// </summary>
        private List<MenuItem> Acoes { get; set; }

        /// <summary>
        /// Rebinding is detected here by property name, so each new BindingContext triggers one
        /// PopularCell pass.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            try
            {
                base.OnPropertyChanged(propertyName);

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
                if (item == null) return;

                // A negative Id marks a section header: the row's controls are replaced by a
                // single button showing the name and all actions are removed. PnlCell is cleared;
                // the user branch puts the row and its actions back when the cell is recycled.
                if (item.Id < 0)
                {
                    ContextActions.Clear();

                    // The header is a Button styled with the section colours, with no Clicked
                    // handler attached.
                    var box = new Button
                    {
                        BorderRadius = 5,
                        BackgroundColor = FormatHelper.Style.Colors.SessaoBackground,
                        TextColor = FormatHelper.Style.Colors.SessaoTexto,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Text = item.Nome
                    };

                    PnlCell.Children.Clear();
                    PnlCell.Children.Add(box);
                }
                else
                {
                    // A cell that showed a header gets its row and actions back.
                    if (!PnlCell.Children.Contains(PnlPrincipal))
                    {
                        PnlCell.Children.Clear();
                        PnlCell.Children.Add(PnlPrincipal);
                        // The saved actions are added back only when PnlPrincipal was missing, so
                        // an ordinary rebind of a member row does not duplicate them.
                        Acoes.ForEach(ContextActions.Add);
                    }

                    LblNome.Text = item.Nome;
                    LblLocalizacao.Text = FormatHelper.TraduzirMensagem(item.Localizacao);

                    // Online members get the "OnLine" text and the "circulo_verde" image; others
                    // get the last-seen date, or an empty label when DataAtualizacao is null.
                    if (item.OnLine)
                    {
                        LblData.Text = FormatHelper.GetString("OnLine");
                        ImgOnLine.Source = ImageSource.FromFile("circulo_verde");
                    }
                    else
                    {
                        LblData.Text = item.DataAtualizacao == null ? string.Empty : FormatHelper.FormatarDataVisto(item.DataAtualizacao.Value);
                        ImgOnLine.Source = ImageSource.FromFile("circulo_cinza");
                    }

                    if (string.IsNullOrEmpty(item.Foto))
                    {
                        ImgFoto.Source = ImageSource.FromFile("SemFoto_original");
                        // FotoAtual is cleared here, so a later photo value still triggers a load.
                        FotoAtual = null;
                        return;
                    }

                    if (item.Foto == FotoAtual) return; // REALIZA O CARREGAMENTO SOMENTE DA PRIMEIRA VEZ OU COM ALTERACAO DE FOTO
                    FotoAtual = item.Foto;

                    CarregarFoto(item);
                }
            }
		    catch (Exception ex)
		    {
		        ErrorHelper.TratarErro(this, "OnDataBinder", ex);    
		    }
        }

        /// <summary>
        /// Fetches the member photo through IDownloadHelper. If GetDownload reports
        /// StatusDownload.Finalizado the stored file is shown; otherwise a progress handler shows
        /// it once the download finishes, and the download is started unless already EmAndamento.
        /// The empty check reads Foto, while the requested name is built from FotoMobile.
        /// </summary>
        private void CarregarFoto(UsuarioMobileModel item)
        {
            try
            {
                if (string.IsNullOrEmpty(item.Foto)) return;

                GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);

                var download = DependencyService.Get<IDownloadHelper>();
                download = download.GetDownload("http://s3.amazonaws.com/exampleapp/small/" + item.FotoMobile);

                ImageSource image;

                if (download.Status == StatusDownload.Finalizado)
                {
                    // Even a finished download is applied through the main thread, so the photo
                    // appears after this method returns.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            image = ImageSource.FromFile(download.Uri.AbsolutePath);

                            if (ImgFoto.Source != null && ImgFoto.Source.Equals(image)) return;

                            if (image != null)
                            {
                                ImgFoto.Aspect = Aspect.AspectFill;
                                ImgFoto.Source = image;
                            }
                            else
                            {
                                // When no source could be made, the stored file is deleted and
                                // CarregarFoto is called again for the same item.
                                download.DeleteImage(download.FileName);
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
                    var progress = download.ProgressReporter as Progress<DownloadBytesProgress>;
                    if (progress != null)
                    {
                        progress.ProgressChanged +=
                            (sender, args) =>
                            {
                                if (args.IsFinished)
                                {
                                    var current = BindingContext as UsuarioMobileModel;
                                    // A recycled cell may show another member by the time the
                                    // download ends; comparing references keeps an old photo from
                                    // overwriting the current one.
                                    if (ReferenceEquals(item, current))
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            try
                                            {
                                                image = ImageSource.FromFile(download.Uri.AbsolutePath);

                                                ImgFoto.Aspect = Aspect.AspectFill;
                                                if (image != null)
                                                {
                                                    ImgFoto.Source = image;
                                                }

                                                // If ImgFoto still has no source after this attempt,
                                                // the downloaded file is deleted.
                                                if (ImgFoto.Source == null)
                                                    download.DeleteImage(download.FileName);
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorHelper.TratarErro(this, "CarregarFoto", ex);
                                            }
                                        });
                                    }
                                }
                            };
                    }

                    if (download.Status != StatusDownload.EmAndamento)
                    {
                        download.IniciarDownload();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "CarregarFoto", ex);
            }
        }

        /// <summary>
        /// Opens PerfilUsuarioView with only the member's Id passed as PageItem.Codigo; the modal
        /// push is not awaited.
        /// </summary>
        private void ExibirPerfil(UsuarioMobileModel item)
        {
            try
            {
                var page = new PerfilUsuarioView
                {
                    BindingContext = new PageItem()
                    {
                        Codigo = item.Id
                    }
                };

                App.Navigation.PushModalAsync(page);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ExibirPerfil", ex);
            }
        }

        /// <summary>
        /// Builds an action sheet whose only entry besides Cancel opens the member's profile; the
        /// item is read before the await, so the sheet acts on the member bound when the click
        /// happened.
        /// </summary>
        async void Button_OnClicked(object sender, EventArgs e)
        {
            try
            {
                var item = BindingContext as UsuarioMobileModel;

                if (item == null) return;

                var config = new ActionSheetConfig();
                config.SetTitle(FormatHelper.GetString("OpcoesDeGrupo"));
                config.SetCancel(FormatHelper.GetString("Cancelar"), null);

                // The icon is loaded from app resources at 24 by 24 before the sheet entry is
                // added.
                var icon = await BitmapLoader.Current.LoadFromResource("user_perfil32", 24, 24);

                config.Add(FormatHelper.GetString("ExibirPerfil"), () =>
                {
                    ExibirPerfil(item);
                }, icon);

                // The sheet opens through the main thread and has its own catch, since exceptions
                // raised inside this delegate are not caught by the outer try.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        UserDialogs.Instance.ActionSheet(config);
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.TratarErro(this, "ButtonClick", ex);
                    }
                });

               
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Menu_Clicked", ex);
            }

        }
    }
}
