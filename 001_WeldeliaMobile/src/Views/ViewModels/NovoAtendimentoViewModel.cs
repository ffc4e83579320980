/*
 * Drives the page that opens a new support ticket. Init loads the subject list into Assuntos, the
 * user picks a subject by index and types a message, and the confirm command creates the ticket
 * and posts that message as its first. As an assunto observer, any list update reloads the
 * subjects from the service and ignores the list it receives. A loading dialog covers the two
 * server calls and is hidden on each way out.
 */
using Acr.UserDialogs;
using DLToolkit.PageFactory;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Weldelia.Models;
using Weldelia.Models.Configuracao;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Interfaces;

namespace Weldelia.Mobile.Views.ViewModels
{
    public class NovoAtendimentoViewModel : BasePageModel, IAssuntoObserver
    {
        public string Icone
        {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        public string Titulo
        {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        public int AssuntoIndex {
            get { return GetField<int>(); }
            set { SetField(value); }
        }

        public string Mensagem {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        public List<AtendimentoAssuntoModel> Assuntos
        {
            get { return GetField<List<AtendimentoAssuntoModel>>(); }
            set { SetField(value); }
        }

        public ICommand ConfirmarCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField(value); }
        }

        public NovoAtendimentoViewModel()
        {
            Icone = "menu_Atendimento";
            Titulo = FormatHelper.GetString("NovoAtendimento");
            // -1 means no subject is picked; ValidarCampos rejects any negative index.
            AssuntoIndex = -1;
            ConfirmarCommand = new PageFactoryCommand(ConfirmarCommandCall);
        }

        async void ConfirmarCommandCall()
        {
            try
            {
                if (!ValidarCampos())
                {
                    return;
                }
                
                // Shown only after validation passes, so a rejected form shows just the error
                // toast.
                UserDialogs.Instance.ShowLoading(FormatHelper.GetString("Enviando"));
                using (var servico = new AtendimentoMobileService(App.UnitOfWork))
                {
                    // AssuntoIndex is a position in Assuntos as loaded by Init, and the ticket is
                    // created from that entry's Id.
                    var atendimento = await servico.Adicionar(Assuntos[AssuntoIndex].Id);

                    // A null ticket hides the loader, waits 200 ms and then alerts, leaving the
                    // page open for another try.
                    if (atendimento == null)
                    {
                        UserDialogs.Instance.HideLoading();
                        await System.Threading.Tasks.Task.Delay(200);
                        UserDialogs.Instance.Alert(FormatHelper.GetString("ErroAdicionarAtendimento"));
                        return;
                    }

                    using (var servicoMensagem = new MensagemMobileService(App.UnitOfWork))
                    {
                        // null stands where EnviarAnexoViewModel passes an attachment Id, so the
                        // first message goes without an attachment.
                        await servicoMensagem.EnviarMensagem(atendimento.Id, Mensagem, null);
                    }
                }
                // The page is popped before the loader is hidden.
                await PageFactory.PopPageAsync(false);

                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                ErrorHelper.TratarErro(this, "ConfirmarCommandCall", ex);
            }
        }

        bool ValidarCampos()
        {
            // The subject is checked before the message. Each failure shows a 2000 ms error toast
            // and returns false, and an exception also ends in false.
            try
            {
                if (AssuntoIndex < 0)
                {
                    UserDialogs.Instance.ShowError(FormatHelper.GetString("ErroSelecionarAssunto"), 2000);

                    return false;
                }

                if (string.IsNullOrEmpty(Mensagem))
                {
                    UserDialogs.Instance.ShowError(FormatHelper.GetString("ErroSemMensagemAtendimento"), 2000);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ValidarCampos", ex);
            }

            return false;
        }

        public async void Init()
        {
            try
            {
                using (var servico = new AtendimentoMobileService(App.UnitOfWork))
                {
                    this.Assuntos = await servico.ListarAssuntos();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Init", ex);
            }
        }

        /// <summary>
        /// The given list is not used; the subjects are fetched again through Init.
        /// </summary>
        public void UpdateList(IList<AtendimentoAssuntoModel> lista)
        {
            Init();
        }
    }
}
