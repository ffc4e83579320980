/*
 * Renders one publication comment in a list cell: whenever the BindingContext changes, PopularCell
 * fills the text and long-formatted date, rebuilds the context actions and starts loading the
 * author's photo. The delete action appears only for comments by the signed-in user and, after a
 * confirmation dialog, is announced through MessagingCenter rather than handled here. Photos come
 * from IDownloadHelper; a finished download is shown at once, otherwise a one-shot ProgressChanged
 * handler sets the image later. The current subscription is kept in two fields so that rebinding
 * can detach it before a new load begins.
 */
using Acr.UserDialogs;
using Weldelia.Models.Publicacao;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileServices.Base;
using System;
using Xamarin.Forms;

namespace Weldelia.Mobile.Views.ViewContent
{
    public partial class PublicacaoComentarioCell : NoSelectedViewCell
    {
        /// <summary>
        /// Signed-in user's id, read once at construction; if the session lookup throws, it keeps
        /// its default of zero.
        /// </summary>
        readonly long _meuId;
        /// <summary>
        /// Progress source and handler of the pending photo download, kept as a pair so
        /// SoltarProgresso can unsubscribe exactly the handler this cell attached.
        /// </summary>
        Progress<DownloadBytesProgress> _progresso;
        EventHandler<DownloadBytesProgress> _handlerProgresso;

        public PublicacaoComentarioCell()
        {
            InitializeComponent();
            try
            {
                _meuId = new BaseMobileService(App.UnitOfWork).Sessao.UserId;
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Contrutor", ex);
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            try
            {
                base.OnPropertyChanged(propertyName);
                if (!string.IsNullOrEmpty(propertyName))
                {
                    // The list reuses cells, so every new binding repopulates the whole cell.
                    if (propertyName == "BindingContext")
                    {
                        PopularCell();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnPropertyChanged", ex);
            }
        }

        void PopularCell()
        {
            try
            {
                var model = BindingContext as PublicacaoComentarioModel;
                if (model == null)
                {
                    return;
                }

                // Cleared on each bind; otherwise a reused cell would keep, or stack up, the
                // delete item from an earlier comment.
                ContextActions.Clear();
                if (model.UsuarioId == _meuId)
                {
                    var apagar = new MenuItem
                    {
                        Text = FormatHelper.GetString("Apagar"),
                        Icon = "delete",
                        IsDestructive = true
                    };
                    // Binding path "." makes the command parameter the cell's current
                    // BindingContext, that is, the comment.
                    apagar.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    apagar.Clicked += (sender, e) =>
                    {
                        try
                        {
                            UserDialogs.Instance.Confirm(
                                new ConfirmConfig
                                {
                                    Title = FormatHelper.GetString("ExcluirComentarioTitulo"),
                                    Message = FormatHelper.GetString("ExcluirComentarioMensagem"),
                                    OkText = FormatHelper.GetString("Sim"),
                                    CancelText = FormatHelper.GetString("Nao"),
                                    OnConfirm = r =>
                                    {
                                        if (r)
                                        {
                                            // Sent only on a "Sim" answer; the sender is this
                                            // cell, so subscribers reach the comment through its
                                            // BindingContext.
                                            MessagingCenter.Send(this, "Apagar");
                                        }
                                    }
                                });
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.TratarErro(this, "Apagar", ex);
                        }
                    };
                    ContextActions.Add(apagar);
                }

                LblTexto.Text = model.Texto;
                LblData.Text = FormatHelper.FormatarDataLonga(model.DataCriacao);
                CarregarFoto(model);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "PupulaCell", ex);
            }
        }

        void CarregarFoto(PublicacaoComentarioModel item)
        {
            try
            {
                // Detaches any handler left from the previous binding, so a download still running
                // for an earlier photo cannot later write into this cell.
                SoltarProgresso();
                // With no photo name, the image from a previously bound comment is cleared.
                if (string.IsNullOrEmpty(item.Foto))
                {
                    ImgFoto.Source = null;
                    return;
                }

                GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);

                // GetDownload returns a download object for the remote small-size image; its
                // Status decides whether the file can be shown right away or must be waited for.
                var download = DependencyService.Get<IDownloadHelper>();
                download = download.GetDownload("http://s3.amazonaws.com/yatapp/small/" + item.Foto, null, false);

                if (download.Status == StatusDownload.Finalizado)
                {
                    Device.BeginInvokeOnMainThread(
                        () =>
                        {
                            try
                            {
                                ImageSource source = ImageSource.FromFile(download.Uri.AbsolutePath);
                                if (source != null)
                                {
                                    ImgFoto.Source = source;
                                }
                                else
                                {
                                    // If no source could be built, the cached file is deleted and
                                    // CarregarFoto runs again, which asks GetDownload for a fresh
                                    // download of the same name.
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
                    // Only a Progress<DownloadBytesProgress> reporter gets a completion handler;
                    // with any other reporter, this call never sets the image.
                    var progress = download.ProgressReporter as Progress<DownloadBytesProgress>;
                    if (progress != null)
                    {
                        EventHandler<DownloadBytesProgress> handler = null;
                        // The handler refers to itself through the variable declared just above,
                        // so it can unsubscribe on the first IsFinished report and fire only once.
                        handler = (sender, args) =>
                        {
                            if (args.IsFinished)
                            {
                                progress.ProgressChanged -= handler;
                                Device.BeginInvokeOnMainThread(
                                    () =>
                                    {
                                        try
                                        {
                                            // The cell may have been rebound while the download
                                            // ran; in that case the photo belongs to another
                                            // comment and is dropped.
                                            if (BindingContext != item)
                                            {
                                                return;
                                            }
                                            var source = ImageSource.FromFile(download.Uri.AbsolutePath);
                                            if (source != null)
                                            {
                                                ImgFoto.Source = source;
                                            }
                                            // If the file still yields no image, it is deleted so
                                            // that a later load can fetch it again.
                                            if (ImgFoto.Source == null)
                                            {
                                                download.DeleteImage(download.FileName);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorHelper.TratarErro(this, "CarregarFoto", ex);
                                        }
                                    });
                            }
                        };
                        _progresso = progress;
                        _handlerProgresso = handler;
                        progress.ProgressChanged += handler;
                    }
                    // A download already in progress is only observed, not restarted; any other
                    // unfinished status triggers IniciarDownload.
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
        /// Unsubscribes the stored handler and clears both fields; when no handler is attached, it
        /// only resets the fields.
        /// </summary>
        void SoltarProgresso()
        {
            if (_progresso != null && _handlerProgresso != null)
            {
                _progresso.ProgressChanged -= _handlerProgresso;
            }
            _progresso = null;
            _handlerProgresso = null;
        }
    }
}
