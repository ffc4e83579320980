/*
 * Backs a modal page that previews a photo or video attachment, takes an optional text, and
 * uploads the attachment in two steps before sending it on. One of the three public Init overloads
 * must run first: it sets the context object, Modulo and File, loads the preview image and enables
 * sending. Sending uploads the main file, and that upload's finish report starts a small thumbnail
 * upload. The thumbnail's finish report then either posts a chat or ticket message with the
 * attachment, or opens the appointment attachment editor. Each step puts a new upload service in
 * _srvUpload, so a cancel stops the one most recently started.
 */
using Acr.UserDialogs;
using DLToolkit.PageFactory;
using System;
using Xamarin.Forms;
using Weldelia.Models;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.Pages;

namespace Weldelia.Mobile.Views.ViewModels
{
    public class EnviarAnexoViewModel : BasePageModel
    {
        public string Titulo {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Init sets ShowImage true and ShowVideo false for both attachment types, so a video is
        /// previewed by a still frame shown through ImageSource.
        /// </summary>
        public bool ShowImage {
            get { return GetField<bool>(); }
            set { SetField(value); }
        }

        public bool ShowVideo {
            get { return GetField<bool>(); }
            set { SetField(value); }
        }

        public string VideoPath {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        public ModuloSistema Modulo {
            get { return GetField<ModuloSistema>(); }
            set { SetField(value); }
        }

        public ConversaMobileModel Conversa {
            get { return GetField<ConversaMobileModel>(); }
            set { SetField(value); }
        }

        public AtendimentoMobileModel Atendimento {
            get { return GetField<AtendimentoMobileModel>(); }
            set { SetField(value); }
        }

        public CompromissoMobileModel Compromisso {
            get { return GetField<CompromissoMobileModel>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Holds the picture bytes and dimensions that the uploads and the thumbnail read. For a
        /// photo this is the file opened by a public Init; for a video it is a frame taken from the
        /// file.
        /// </summary>
        public ImageMobileModel Image {
            get { return GetField<ImageMobileModel>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// The local file being sent: its Path is deleted on a cancel made before sending, and its
        /// Name names the main upload. For a video, its Content and Size are what is uploaded.
        /// </summary>
        public FileInfoModel File {
            get { return GetField<FileInfoModel>(); }
            set { SetField(value); }
        }

        public ImageSource ImageSource {
            get { return GetField<ImageSource>(); }
            set { SetField(value); }
        }

        public string Mensagem {
            get { return GetField<string>(); }
            set
            {
                SetField(value);
                // Sending is enabled only while a message is typed and no upload runs, but Init
                // turns it on even before that.
                SendEnable = !IsBusy && !string.IsNullOrEmpty(Mensagem);
            }
        }

        public string PlaceHolder {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Switched off when sending starts, and back on after a confirmed cancel or a null answer
        /// from EnviarAnexo.
        /// </summary>
        public bool SendEnable {
            get { return GetField<bool>(); }
            set { SetField(value); }
        }

        public AnexoModel Anexo {
            get { return GetField<AnexoModel>(); }
            set { SetField(value); }
        }

        public string Status {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// True from the send press until a cancel or a failed send; CancelarCommandCall uses it to
        /// choose between stopping the upload and closing the page.
        /// </summary>
        public bool IsBusy {
            get { return GetField<bool>(); }
            set { SetField(value); }
        }


        public System.Windows.Input.ICommand EnviarCommand {
            get { return GetField<System.Windows.Input.ICommand>(); }
            set { SetField(value); }
        }

        public System.Windows.Input.ICommand CancelarCommand {
            get { return GetField<System.Windows.Input.ICommand>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Upload service of the step running now. EnviarImagem, EnviarVideo and both thumbnail
        /// methods each replace it with a new instance, and CancelarCommandCall stops whichever one
        /// it holds.
        /// </summary>
        IUploadService _srvUpload;

        public EnviarAnexoViewModel()
        {
            try
            {
                EnviarCommand = new PageFactoryCommand(EnviarCommandCall);
                CancelarCommand = new PageFactoryCommand(CancelarCommandCall);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex);
            }
        }

        async void CancelarCommandCall()
        {
            try
            {
                // While busy, a confirmed cancel stops the current upload and re-enables sending
                // but keeps the page open. Anexo and File are left as they are, so pressing send
                // again starts over from the main upload.
                if (IsBusy)
                {
                    var resultado = await UserDialogs.Instance.ConfirmAsync(FormatHelper.GetString("Confirmar_CancelarEnvio"), FormatHelper.GetString("Atencao"), FormatHelper.GetString("Sim"), FormatHelper.GetString("Nao"));

                    if (resultado)
                    {
                        _srvUpload?.CancelUpload();
                        IsBusy = false;
                        SendEnable = true;
                    }
                }
                else
                {
                    // When not busy, nothing is being uploaded, so the local file is removed
                    // before the modal page closes.
                    DependencyService.Get<IPathService>().DeleteFile(File.Path);

                    await PageFactory.PopModalPageAsync(true);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "CancelarCommandCall", ex);
            }
        }

        void EnviarCommandCall()
        {
            try
            {
                // The flags are set before the upload starts. The upload methods are async void,
                // so this call returns at once, and these flags are what keep the page in its
                // sending state.
                SendEnable = false;
                IsBusy = true;

                // Only Imagem and Video start an upload.
                switch (Anexo.TipoAnexo)
                {
                    case TipoAnexo.Imagem:
                        EnviarImagem();
                        break;
                    case TipoAnexo.Video:
                        EnviarVideo();
                        break;
                }

            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "EnviarCommandCall", ex);
            }
        }

        async void EnviarImagem()
        {
            try
            {

                this.Status = FormatHelper.GetString("Enviando");

                // Because each step gets a new service instance, this handler hears only the
                // reports of this upload.
                _srvUpload = Xamarin.Forms.DependencyService.Get<IUploadService>(DependencyFetchTarget.NewInstance);
                (_srvUpload.ProgressReporter as Progress<UploadBytesProgress> ?? new Progress<UploadBytesProgress>()).ProgressChanged += (sender, progress) =>
                {
                    // Progress reports drive the next step. A cancel report shows the cancelled
                    // status, the finish report starts the thumbnail upload, and any other report
                    // updates the percentage.
                    if (progress.IsCancel)
                    {
                        this.Status = FormatHelper.GetString("EnvioCancelado");
                    }
                    else if (progress.IsFinished)
                    {
                        EnviarThumbnail();
                    }
                    else
                    {
                        // The percentage is scaled by 0.9 before P1 formatting: a PercentComplete
                        // of 0.5 gives 0.45, shown as 45.0 %. The full value appears only when the
                        // thumbnail upload finishes.
                        this.Status = $"{FormatHelper.GetString("Enviando")} {((float)progress.PercentComplete * 0.9).ToString("P1")}";
                    }
                };

                // Dimensions and size come from Image, the copy opened by Init, not from the file
                // on disk.
                Anexo.AlturaAnexo = Image.Height;
                Anexo.LarguraAnexo = Image.Width;
                Anexo.TamanhoAnexo = Image.Size;
                // The awaited result becomes the attachment's Path. The photo goes to the Large
                // repository, while its thumbnail later goes to Small.
                Anexo.Path = await _srvUpload.CreateUploadTask(Image.Bytes, TipoRepositorio.Large, false, File.Name);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "EnviarImagem", ex);
            }
        }

        async void EnviarVideo()
        {
            try
            {

                this.Status = FormatHelper.GetString("Enviando");

                _srvUpload = Xamarin.Forms.DependencyService.Get<IUploadService>(DependencyFetchTarget.NewInstance);
                (_srvUpload.ProgressReporter as Progress<UploadBytesProgress> ?? new Progress<UploadBytesProgress>()).ProgressChanged += (sender, progress) =>
                {
                    if (progress.IsCancel)
                    {
                        this.Status = FormatHelper.GetString("EnvioCancelado");
                    }
                    else if (progress.IsFinished)
                    {

                        EnviarThumbnailVideo();
 
                    }
                    else
                    {
                        this.Status = $"{FormatHelper.GetString("Enviando")} {((float)progress.PercentComplete * 0.9).ToString("P1")}";
                    }
                };
                // For a video, the dimensions are those of the frame taken in Init, while the size
                // and uploaded bytes are those of the whole video file, sent to the Videos
                // repository.
                Anexo.AlturaAnexo = Image.Height;
                Anexo.LarguraAnexo = Image.Width;
                Anexo.TamanhoAnexo = File.Size;
                Anexo.Path = await _srvUpload.CreateUploadTask(File.Content, TipoRepositorio.Videos, false, File.Name);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "EnviarImagem", ex);
            }
        }

        async void EnviarThumbnail()
        {
            try
            {
                // Replacing _srvUpload makes a cancel during this step stop the thumbnail upload
                // rather than the main one that has already finished.
                _srvUpload = Xamarin.Forms.DependencyService.Get<IUploadService>(DependencyFetchTarget.NewInstance);
                (_srvUpload.ProgressReporter as Progress<UploadBytesProgress> ?? new Progress<UploadBytesProgress>()).ProgressChanged += (sender, progress) =>
                {
                    if (progress.IsCancel)
                    {
                        this.Status = FormatHelper.GetString("EnvioCancelado");
                    }
                    else if (progress.IsFinished)
                    {
                        // (float)1 with P1 shows 100.0 %, completing the 90 % scale used during
                        // the main upload.
                        this.Status = $"{FormatHelper.GetString("Enviando")} {((float)1).ToString("P1")}";

                        // Modulo was set by the Init overload that opened the page. Conversa,
                        // Atendimento and Equipamento post a message, Agenda opens the appointment
                        // attachment editor, and any other value stops here.
                        switch (Modulo)
                        {
                            case ModuloSistema.Conversa:
                            case ModuloSistema.Atendimento:
                            case ModuloSistema.Equipamento:
                                EnviarMensagem();
                                break;
                            case ModuloSistema.Agenda:
                                EnviarCompromissoAnexo();
                                break;
                        }
                    }
                };

                // The photo is resized with 256 by 256 as the size arguments and saved as a new
                // local file; that file's content and name are what get uploaded.
                var imageThumbnailModel = DependencyService.Get<IImageService>().ResizeImage(Image.Bytes, 256f, 256f);
                var file = await DependencyService.Get<IPathService>().SaveFile(imageThumbnailModel.Bytes, TipoArquivo.Imagem);
                // The name is set before the upload: its IsFinished report above sends the attachment
                // before the awaited name would come back.
                Anexo.Foto = file.Name;
                await _srvUpload.CreateUploadTask(file.Content, TipoRepositorio.Small, false, file.Name);
            }
            catch (Exception ex)
            {
                Weldelia.Mobile.Helpers.ErrorHelper.TratarErro(this, "EnviarImagem", ex);
            }
        }


        async void EnviarThumbnailVideo()
        {
            try
            {
                _srvUpload = Xamarin.Forms.DependencyService.Get<IUploadService>(DependencyFetchTarget.NewInstance);
                (_srvUpload.ProgressReporter as Progress<UploadBytesProgress> ?? new Progress<UploadBytesProgress>()).ProgressChanged += (sender, progress) =>
                {
                    if (progress.IsCancel)
                    {
                        this.Status = FormatHelper.GetString("EnvioCancelado");
                    }
                    else if (progress.IsFinished)
                    {
                        this.Status = $"{FormatHelper.GetString("Enviando")} {((float)1).ToString("P1")}";

                        // After a video, Conversa, Atendimento and Equipamento go on to send a
                        // message, and Agenda to the appointment's attachment, as after a photo.
                        switch (Modulo)
                        {
                            case ModuloSistema.Conversa:
                            case ModuloSistema.Atendimento:
                            case ModuloSistema.Equipamento:
                                EnviarMensagem();
                                break;
                            case ModuloSistema.Agenda:
                                EnviarCompromissoAnexo();
                                break;
                        }
                    }
                };

                // For a video, the extracted frame's bytes are saved as they are, without the
                // resize used for photos.
                var file = await DependencyService.Get<IPathService>().SaveFile(Image.Bytes, TipoArquivo.Imagem);
                // The name is set before the upload: its IsFinished report above sends the attachment
                // before the awaited name would come back.
                Anexo.Foto = file.Name;
                await _srvUpload.CreateUploadTask(file.Content, TipoRepositorio.Small, false, file.Name);
             }
            catch (Exception ex)
            {
                Weldelia.Mobile.Helpers.ErrorHelper.TratarErro(this, "EnviarImagem", ex);
            }

        }

        /// <summary>
        /// Registers the uploaded attachment with the server and then posts the typed message with
        /// its Id. The page closes only after both calls finish without error.
        /// </summary>
        async void EnviarMensagem()
        {
            try
            {
                using (var servico = new MensagemMobileService(App.UnitOfWork))
                {
                    // A null result from the server resets the busy state so the user can try
                    // again, with Anexo kept for that retry.
                    var enviado = await servico.EnviarAnexo(Anexo);

                    if (enviado == null)
                    {
                        await UserDialogs.Instance.AlertAsync("Erro ao enviar anexo", "Erro", "Ok");
                        SendEnable = true;
                        IsBusy = false;
                        return;
                    }
                    else
                    {
                        // The server's copy replaces Anexo, so the message refers to the Anexo.Id
                        // the server returned.
                        Anexo = enviado;
                        // Atendimento posts by ticket Id. Conversa and Equipamento both use
                        // Conversa's Tipo and Id, so Conversa must be set for either of them.
                        if (Modulo == ModuloSistema.Atendimento)
                        {
                            await servico.EnviarMensagem(Atendimento.Id, Mensagem, Anexo.Id);
                        }
                        else
                        {
                            await servico.EnviarMensagem(Conversa.Tipo, Conversa.Id, Mensagem, Anexo.Id);
                        }
                    }
                }

                await PageFactory.PopModalPageAsync(true);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "EnviarMensagem", ex, true);
            }
        }

        async void EnviarCompromissoAnexo()
        {
            try
            {
                // A missing appointment ends the flow here, before the attachment is registered.
                if (Compromisso == null)
                    return;

                AnexoModel enviado;
                using (var servico = new MensagemMobileService(App.UnitOfWork))
                {
                    // Kept apart from Anexo, so a null answer leaves the attachment for a retry.
                    enviado = await servico.EnviarAnexo(Anexo);
                }

                using (var servico = new AgendaMobileService(App.UnitOfWork))
                {
                    // The link between appointment, attachment and current user is only built
                    // here. It is handed to AgendaAnexoEditViewModel.Init on the next page.
                    CompromissoAnexoMobileModel novoanexo = new Mobile.MobileModels.CompromissoAnexoMobileModel()
                    {
                        CompromissoId = Compromisso.Id,
                        AnexoId = enviado.Id,
                        UsuarioId = servico.Sessao.UserId
                    };
                    // This modal closes without animation first, and the editor page is then
                    // pushed with animation.
                    await PageFactory.PopModalPageAsync(false);
                    PageFactory.GetPageAsNewInstance<AgendaAnexoEditViewModel>(false).SendActionToPageModel(v => { v.Init(novoanexo); }).PushPage(true);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "EnviarCompromissoAnexo", ex, true);
            }
        }

        /// <summary>
        /// Finishes setup after a public Init: it picks the title and preview for the attachment
        /// type, then stores Anexo and enables sending. Being async void, it lets the public Init
        /// return before a video's frame is loaded.
        /// </summary>
        async void Init(AnexoModel anexo)
        {
            try
            {

                switch (anexo.TipoAnexo)
                {
                    case TipoAnexo.Imagem:
                        Titulo = FormatHelper.GetString("EnviarFoto");
                        // The stream factory reads Image.Bytes when the image loads, so Image must
                        // already hold the photo opened by the public Init.
                        this.ImageSource = ImageSource.FromStream(() => new System.IO.MemoryStream(Image.Bytes));
                        this.ShowVideo = false;
                        this.ShowImage = true;
                        break;
                    case TipoAnexo.Video:
                        Titulo = FormatHelper.GetString("EnviarVideo");
                        // A video gets no Image from the public Init, so one frame of the file at
                        // anexo.Path serves as preview, as the source of the dimensions and as the
                        // thumbnail.
                        Image = await DependencyService.Get<IImageService>().GetImageFromVideo(anexo.Path);
                        this.ImageSource = ImageSource.FromStream(() => new System.IO.MemoryStream(Image.Bytes));
                        this.ShowVideo = false;
                        this.ShowImage = true;
                        break;
                }

                // Anexo is stored only after the switch, so for a video it is set once the frame
                // has been fetched.
                this.Anexo = anexo;
                // Enabled here whatever Mensagem holds, so an attachment can be sent with no text.
                this.SendEnable = true;
                this.PlaceHolder = FormatHelper.GetString("DigiteUmaMensagem");
                this.Status = FormatHelper.GetString("AguardandoConfirmacaoEnvio");
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Init", ex);
            }
        }

        /// <summary>
        /// Each public Init sets the context object and Modulo that decide where the attachment
        /// goes after upload, plus the File being sent. Photos are opened here with 1024, 1024 as
        /// the size arguments; videos are left to the private Init.
        /// </summary>
        public void Init(ConversaMobileModel conversa, AnexoModel anexo, FileInfoModel file)
        {
            Conversa = conversa;
            Modulo = ModuloSistema.Conversa;
            File = file;

            if (anexo.TipoAnexo == TipoAnexo.Imagem)
            {
                Image = DependencyService.Get<IImageService>().OpenImage(file.Path, 1024, 1024);
            }

            Init(anexo);
        }

        /// <summary>
        /// Agenda context: after upload, the attachment is linked to this appointment instead of
        /// being posted as a message.
        /// </summary>
        public void Init(CompromissoMobileModel compromisso, AnexoModel anexo, FileInfoModel file)
        {
            Compromisso = compromisso;
            Modulo = ModuloSistema.Agenda;
            File = file;

            if (anexo.TipoAnexo == TipoAnexo.Imagem)
            {
                Image = DependencyService.Get<IImageService>().OpenImage(file.Path, 1024, 1024);
            }

            Init(anexo);
        }

        /// <summary>
        /// Atendimento context: after upload, the message is posted to this ticket by its Id.
        /// </summary>
        public void Init(AtendimentoMobileModel atendimento, AnexoModel anexo, FileInfoModel file)
        {
            Atendimento = atendimento;
            Modulo = ModuloSistema.Atendimento;
            File = file;

            if (anexo.TipoAnexo == TipoAnexo.Imagem)
            {
                Image = DependencyService.Get<IImageService>().OpenImage(file.Path, 1024, 1024);
            }

            Init(anexo);
        }
    }
}
