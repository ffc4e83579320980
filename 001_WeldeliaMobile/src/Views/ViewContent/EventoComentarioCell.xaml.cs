/*
 * Shows one event comment in a list cell: its text, long-formatted creation date and the author's
 * photo, plus a delete context action only when the comment belongs to the signed-in user. Each
 * time the binding context changes, PopularCell rebuilds the cell for the new item. CarregarFoto
 * fetches the photo through the platform download helper, either loading an already finished file
 * or hooking the progress reporter and starting the transfer. Confirmed deletions are announced
 * through MessagingCenter rather than handled here.
 */
using System;
using Xamarin.Forms;
using Weldelia.Models.Evento;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileServices.Base;

namespace Weldelia.Mobile.Views.ViewContent
{
    public partial class EventoComentarioCell : NoSelectedViewCell
    {
        /// <summary>
        /// Id of the signed-in user, read once when the cell is built; it stays zero if the session
        /// lookup throws.
        /// </summary>
        private readonly long _meuId;

        public EventoComentarioCell()
        {
            InitializeComponent();

            try { _meuId = new BaseMobileService(App.UnitOfWork).Sessao.UserId; }
            catch (Exception ex) { ErrorHelper.TratarErro(this, "Contrutor", ex); }
        }

        /// <summary>
        /// List cells are reused, so PopularCell reruns for each new BindingContext rather than
        /// only once after construction.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            try
            {
                base.OnPropertyChanged(propertyName);

                if (!string.IsNullOrEmpty(propertyName))
                    if (propertyName == "BindingContext") PopularCell();
            }
            catch (Exception ex) { ErrorHelper.TratarErro(this, "OnPropertyChanged", ex); }
        }

        private void PopularCell()
        {
            try
            {
                var item = BindingContext as EventoComentarioModel;
                // A null or non-comment context leaves the cell as it was.
                if (item == null) return;

                // Clearing first stops a reused cell from keeping the delete action of a previous
                // item owned by the user.
                ContextActions.Clear();

                // Only comments whose author id equals the session user id get the delete action.
                if (item.UsuarioId == _meuId)
                {
                    var dalete = new MenuItem
                    {
                        Text = FormatHelper.GetString("Apagar"),
                        Icon = (FileImageSource)"delete",
                        IsDestructive = true
                    };

                    // The menu item's CommandParameter is bound to the whole bound comment.
                    dalete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    dalete.Clicked += (sender, e) =>
                    {
                        try
                        {
                            Acr.UserDialogs.UserDialogs.Instance.Confirm(new Acr.UserDialogs.ConfirmConfig
                            {
                                Title = FormatHelper.GetString("ExcluirComentarioTitulo"),
                                Message = FormatHelper.GetString("ExcluirComentarioMensagem"),
                                OkText = FormatHelper.GetString("Sim"),
                                CancelText = FormatHelper.GetString("Nao"),
                                OnConfirm = r =>
                                {
                                    // Only a confirmed dialog sends the "Apagar" message, with
                                    // this cell as sender, so subscribers can read its
                                    // BindingContext.
                                    if (r) MessagingCenter.Send(this, "Apagar");
                                }
                            });
                        }
                        catch (Exception ex) { ErrorHelper.TratarErro(this, "Apagar", ex); }
                    };
                    ContextActions.Add(dalete);
                }
                LblTexto.Text = item.Texto;
                LblData.Text = FormatHelper.FormatarDataLonga(item.DataCriacao);
                CarregarFoto(item);
            }
            catch (Exception ex) { ErrorHelper.TratarErro(this, "PupulaCell", ex); }
        }

        private void CarregarFoto(EventoComentarioModel item)
        {
            try
            {
                // With no photo name there is nothing to download, and any previous image is cleared.
                if (string.IsNullOrEmpty(item.Foto)) { ImgFoto.Source = null; return; }

                GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);

                var download = DependencyService.Get<IDownloadHelper>();
                // The helper's result is kept in place of the helper itself, and its Status
                // decides which branch below runs.
                download = download.GetDownload("http://s3.amazonaws.com/yatapp/small/" + item.Foto);

                // A finished download is already on disk, so only the image source is set, on the
                // main thread.
                if (download.Status == StatusDownload.Finalizado)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            var stream = ImageSource.FromFile(download.Uri.AbsolutePath);
                            if (stream != null) ImgFoto.Source = stream;
                            else
                            {
                                // A null source from the local file deletes that file and calls
                                // CarregarFoto again for the same item.
                                download.DeleteImage(download.FileName);
                                CarregarFoto(item);
                            }
                        }
                        catch (Exception ex) { ErrorHelper.TratarErro(this, "CarregarFoto", ex); }
                    });
                }
                else
                {
                    // Progress events are watched only when the reporter is a Progress of
                    // DownloadBytesProgress.
                    var bytesProgress = download.ProgressReporter as Progress<DownloadBytesProgress>;
                    if (bytesProgress != null)
                    {
                        bytesProgress.ProgressChanged += (sender, args) =>
                        {
                            if (args.IsFinished)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    try
                                    {
                                        // By the time the transfer ends the cell may show another
                                        // comment, so a changed context skips the update.
                                        if (!ReferenceEquals(BindingContext, item)) return;
                                        var stream = ImageSource.FromFile(download.Uri.AbsolutePath);
                                        if (stream != null) ImgFoto.Source = stream;

                                        // A file that produced no image is deleted so a later load
                                        // can fetch it again.
                                        if (ImgFoto.Source == null) download.DeleteImage(download.FileName);
                                    }
                                    catch (Exception ex) { ErrorHelper.TratarErro(this, "CarregarFoto", ex); }
                                });
                            }
                        };
                    }

                    // A transfer already in progress is not started again; the handler above still
                    // receives its completion.
                    if (download.Status != StatusDownload.EmAndamento) download.IniciarDownload();
                }
            }
            catch (Exception ex) { ErrorHelper.TratarErro(this, "CarregarFoto", ex); }
        }
    }
}
