/*
 * Shows a favorite user in a list cell: the name, a long-format update date and a photo. The
 * constructor builds the layout and adds two context-menu actions, which send "Perfil" or "Apagar"
 * through MessagingCenter with the cell as sender. Each time the binding context changes to a
 * UsuarioFavoritoModel, the labels are filled and the photo is requested from the platform
 * download service. A finished file is shown at once; an unfinished one is shown when the
 * download's progress events report completion. Exceptions in each step go to ErrorHelper instead
 * of propagating.
 */
using System;
using System.Text;
using Xamarin.Forms;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.Helpers;
using Weldelia.Models.Usuario;

namespace Weldelia.Mobile.Views.ViewContent
{
    public partial class FavoritoCell : NoSelectedViewCell
    {
        public FavoritoCell()
        {
            InitializeComponent();
            // The menu is built once per cell instance, while the content is filled later from
            // OnPropertyChanged whenever a new item is bound.
            ConfiguraMenu();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            try
            {
                base.OnPropertyChanged(propertyName);

                if (!string.IsNullOrEmpty(propertyName))
                {
                    // Only a change of the binding context repopulates the cell; other property
                    // changes leave the labels and image as they are.
                    if (propertyName == "BindingContext")
                    {
                        PopularCell();
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "OnPropertyChanged", e, false);
            }
        }

        private void ConfiguraMenu()
        {
            try
            {
                var addToFavoritos = new MenuItem()
                {
                    Text = FormatHelper.GetString("Perfil"),
                    Icon = "user_perfil_white",                    
                };
                // Binding to "." makes the command parameter the cell's current bound item, so it
                // follows the cell when it is rebound.
                addToFavoritos.SetBinding(MenuItem.CommandParameterProperty, new Binding(".", BindingMode.Default, null, null));
                addToFavoritos.Clicked += (sender, e) =>
                {
                    // Subscribers get this cell as sender and can read the affected item from its
                    // BindingContext.
                    MessagingCenter.Send(this, "Perfil");
                };
                ContextActions.Add(addToFavoritos);

                // The variable is reused for the second item; the first one is already in
                // ContextActions, so reassigning it does not remove it.
                addToFavoritos = new MenuItem()
                {
                    Text = FormatHelper.GetString("Apagar"),
                    Icon = "delete",
                    IsDestructive = true
                };

                addToFavoritos.SetBinding(MenuItem.CommandParameterProperty, new Binding(".", BindingMode.Default, null, null));
                addToFavoritos.Clicked += (sender, e) =>
                {
                    MessagingCenter.Send(this, "Apagar");
                };
                ContextActions.Add(addToFavoritos);
                
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "ConfiguraMenu", e, false);
            }
        }

        private void PopularCell()
        {
            try
            {                                
                var model = this.BindingContext as UsuarioFavoritoModel;
                // A null context or one of another type returns early and leaves the previous
                // labels and photo showing.
                if (model == null)
                {
                    return;
                }

                LblTitulo.Text = model.Nome;
                LblData.Text = FormatHelper.FormatarDataLonga(model.DataAtualizacao);
                // The unread label is always emptied for favorites.
                LblNaoLidas.Text = string.Empty;

                this.CarregarFoto(model);
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "PopularCell", e, false);
            }
        }
  
        private void CarregarFoto(UsuarioFavoritoModel item)
        {                
                try
                {
                    GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);
                    var download = DependencyService.Get<DependencyServices.IDownloadHelper>();
                    // The request path is the fixed prefix plus the model's Foto value, and the
                    // returned object replaces the service reference for the status, file path and
                    // progress checks below.
                    download = download.GetDownload("http://files.example/small/" + item.Foto, null, false);
                    if (download.Status == DependencyServices.StatusDownload.Finalizado)
                    {
                        // Image properties are changed on the main thread because the image
                        // control belongs to the UI.
                        Device.BeginInvokeOnMainThread(() => {

                            try
                            {
                                ImageSource source = ImageSource.FromFile(download.Uri.AbsolutePath);
                                // When the current source already equals the new one, nothing is
                                // reassigned.
                                if (this.ImgFoto.Source != null && this.ImgFoto.Source.Equals(source))
                                {
                                    return;
                                }
                                                          
                                if (source != null)
                                {
                                    this.ImgFoto.Aspect = Aspect.AspectFill;
                                    this.ImgFoto.Source = source; 
                                }
                                else  // Se der null deleta a imagem, pois pode ter corrompido a imagem no cache e recarrega
                                {
                                    download.DeleteImage(download.FileName);
                                    // The retry runs the whole method again for the same item,
                                    // including the status check and download start.
                                    this.CarregarFoto(item);
                                }

                            }
                            catch (Exception e)
                            {
                                ErrorHelper.TratarErro(this, "CarregarFoto", e, false);
                            }

                        });

                    }
                    else
                    {
                        // Only a reporter of type Progress<DownloadBytesProgress> gets a
                        // completion handler; otherwise the download may start but the cell is not
                        // updated when it ends.
                        var progressReport = download.ProgressReporter
                                              as Progress<DependencyServices.DownloadBytesProgress>;
                        if (progressReport != null)
                        {
                            progressReport.ProgressChanged += (sender, args) =>
                            {
                                if (args.IsFinished)
                                {
                                    var itemAtual = this.BindingContext as UsuarioFavoritoModel;
                                    // A reused cell may have been rebound while the download ran,
                                    // so a finished download only updates the image if the cell
                                    // still shows the item that started it.
                                    if (item == itemAtual)
                                    {
                                        Device.BeginInvokeOnMainThread(() => {
                                            try
                                            {
                                                ImageSource source = ImageSource.FromFile(download.Uri.AbsolutePath);

                                                this.ImgFoto.Aspect = Aspect.AspectFill;
                                                if (source != null)
                                                {
                                                    this.ImgFoto.Source = source;
                                                }

                                                // If the control still has no source after
                                                // completion, the downloaded file is deleted, so a
                                                // later load of this item fetches it again.
                                                if (this.ImgFoto.Source == null)
                                                {
                                                    download.DeleteImage(download.FileName);
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                ErrorHelper.TratarErro(this, "CarregarFoto", e, false);
                                            }

                                        });
                                   }
                                }

                            };

                        }

                        // A download already in progress is not started again; the completion
                        // handler attached above still reacts when it ends.
                        if (download.Status != DependencyServices.StatusDownload.EmAndamento)
                        {
                            download.IniciarDownload();
                         }
                    }
                    
                }
                catch (Exception e)
                {
                    ErrorHelper.TratarErro(this, "CarregarFoto", e, false);
                }



        }

    }
}
