/*
 * View model for saving an attachment to a compromisso. Init must run first: it loads the
 * compromisso by the attachment's CompromissoId and copies the given attachment into a new Anexo
 * instance that the form binds to. Saving requires a name, sends the attachment through
 * AgendaMobileService.AdicionarAnexos, and increments the compromisso's attachment count. It then
 * stores the compromisso locally and pops the page.
 */
using DLToolkit.PageFactory;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;
using XLabs.Ioc;
using Acr.UserDialogs;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;

namespace Weldelia.Mobile.Views.ViewModels
{
    public class AgendaAnexoEditViewModel : BasePageModel
    {
        #region |Propriedades|
        public string Icone
        {
            get
            {
                return GetField<string>("Icone");
            }
            set
            {
                SetField<string>(value, "Icone");
            }
        }

        public string Titulo
        {
            get
            {
                return GetField<string>("Titulo");
            }
            set
            {
                SetField<string>(value, "Titulo");
            }
        }

        public ICommand SalvarCommand
        {
            get
            {
                return GetField<ICommand>("SalvarCommand");
            }
            set
            {
                SetField<ICommand>(value, "SalvarCommand");
            }
        }

        public CompromissoAnexoMobileModel Anexo
        {
            get
            {
                return GetField<CompromissoAnexoMobileModel>("Anexo");
            }
            set
            {
                SetField<CompromissoAnexoMobileModel>(value, "Anexo");
            }
        }

        public CompromissoMobileModel Compromisso
        {
            get
            {
                return GetField<CompromissoMobileModel>("Compromisso");
            }
            set
            {
                SetField<CompromissoMobileModel>(value, "Compromisso");
            }
        }


        #endregion
        public AgendaAnexoEditViewModel()
        {
            this.Icone = "edit";
            this.Titulo = Helpers.FormatHelper.GetString("Anexos");
            this.SalvarCommand = new PageFactoryCommand(SalvarCommandCall);
        }

        /// <summary>
        /// Contains no awaits, so it runs to completion synchronously. A null model or a failing
        /// lookup goes to ErrorHelper, leaving Compromisso or Anexo unset.
        /// </summary>
        public async void Init(CompromissoAnexoMobileModel model){
            try
            {
                using (AgendaMobileService servicoAgenda = new AgendaMobileService(App.UnitOfWork))
                {
                    Compromisso = servicoAgenda.Obter(model.CompromissoId);
                    Anexo = new CompromissoAnexoMobileModel();
                    MobileServices.Base.BaseMobileService.CopiarPropriedades(model, Anexo);
                }
            }
            catch (Exception ex)
            {
                Helpers.ErrorHelper.TratarErro(this, "Init", ex);
            }
        }

        async void SalvarCommandCall()
        {
            try
            {
                // An empty name alerts and returns before the loading dialog opens, and the
                // finally block still calls HideLoading.
                if (string.IsNullOrEmpty(Anexo.Nome))
                {
                    await UserDialogs.Instance.AlertAsync(Helpers.FormatHelper.GetString("NomeObrigatorio"));
                    return;
                }
                UserDialogs.Instance.ShowLoading(Helpers.FormatHelper.GetString("Aguarde"));

                using (AgendaMobileService servico = new AgendaMobileService(App.UnitOfWork))
                {
                    var lista = new List<CompromissoAnexoMobileModel>();
                    lista.Add(Anexo);
                    var sinc = await servico.AdicionarAnexos(lista);
                    // After the SemInternet alert the method continues, so the count is still
                    // incremented, the compromisso saved locally and the page popped.
                    if (!sinc)
                    {
                        UserDialogs.Instance.HideLoading();
                        await UserDialogs.Instance.AlertAsync(Helpers.FormatHelper.GetString("SemInternet"));
                    }
                    // Assumes Init set Compromisso, otherwise the exception goes to ErrorHelper.
                    Compromisso.TotalAnexos++;
                    servico.SalvarCompromissoLocal(Compromisso);
                    await PageFactory.PopPageAsync(false, true);
                }

            }
            catch (Exception ex)
            {
                Helpers.ErrorHelper.TratarErro(this, "SalvarCommandCall", ex);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
