/*
 * Edits the signed-in user's reminder for one appointment and lets the user decline or remove it.
 * Init maps the stored TipoPeriodo to a picker index; saving maps it back, writes the reminder
 * onto the stored row with its current status, and leaves the page. Removal asks for confirmation,
 * calls the server, and on success returns to the root page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using DLToolkit.PageFactory;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Models;

namespace Weldelia.Mobile.Views.ViewModels
{
    /// <summary>
    /// The user's own settings of an appointment: the reminder, and declining or removing it.
    /// </summary>
    public class AgendaConfigViewModel : BasePageModel
    {
        public AgendaConfigViewModel()
        {
            Icone = "config";
            Titulo = FormatHelper.GetString("Configuracoes");
            // One label per TipoPeriodo value, in enum order, looked up by the key Periodo_
            // followed by the value's name.
            Periodos = Enum.GetValues(typeof(TipoPeriodo)).Cast<TipoPeriodo>().Select(p => FormatHelper.GetString("Periodo_" + p)).ToList();
            SalvarCommand = new PageFactoryCommand(SalvarCommandCall);
            RecusarCommand = new PageFactoryCommand(RecusarCommandCall);
            RemoverCommand = new PageFactoryCommand(RemoverCommandCall);
        }

        public string Icone { get { return GetField<string>(); } set { SetField(value); } }

        public string Titulo { get { return GetField<string>(); } set { SetField(value); } }

        public CompromissoMobileModel Compromisso { get { return GetField<CompromissoMobileModel>(); } set { SetField(value); } }

        public List<string> Periodos { get { return GetField<List<string>>(); } set { SetField(value); } }

        public int PeriodoIndex { get { return GetField<int>(); } set { SetField(value); } }

        public ICommand SalvarCommand { get { return GetField<ICommand>(); } set { SetField(value); } }

        public ICommand RecusarCommand { get { return GetField<ICommand>(); } set { SetField(value); } }

        public ICommand RemoverCommand { get { return GetField<ICommand>(); } set { SetField(value); } }

        public void Init(CompromissoMobileModel compromisso, bool novo)
        {
            // The index counts from Minutos: a stored value of (int)Minutos + 2 gives 2, anything
            // below Minutos gives 0, and SalvarCommandCall reverses the mapping.
            PeriodoIndex = Math.Max(0, (int)compromisso.TipoPeriodo - (int)TipoPeriodo.Minutos);
            Compromisso = compromisso;
        }

        private async void SalvarCommandCall()
        {
            try
            {
                using (var servico = new AgendaMobileService(App.UnitOfWork))
                {
                    // The reminder goes onto the stored row: the model given may predate an answer
                    // just saved (accepting opens this page with the appointment as it was).
                    var compromisso = servico.Obter(Compromisso.Id) ?? Compromisso;
                    // Only the reminder fields come from the bound model; the rest of the stored
                    // row stays as the service returned it.
                    compromisso.Notificar = Compromisso.Notificar;
                    compromisso.Periodo = Compromisso.Periodo;
                    compromisso.TipoPeriodo = TipoPeriodo.Minutos + PeriodoIndex;
                    // Passing the row's own status saves the reminder without changing the user's
                    // answer.
                    servico.AtualizarStatus(compromisso, compromisso.Status);
                }
                await PageFactory.PopPageAsync();
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "SalvarCommandCall", ex);
            }
        }

        private async void RecusarCommandCall()
        {
            // Declines using the model as it was given, then leaves the page.
            new AgendaMobileService(App.UnitOfWork).AtualizarStatus(Compromisso, StatusConfirmacaoCompromisso.Recusado);
            await PageFactory.PopPageAsync();
        }

        private async void RemoverCommandCall()
        {
            try
            {
                if (!await UserDialogs.Instance.ConfirmAsync(FormatHelper.GetString("RemoverCompromisso_Mensagem"), FormatHelper.GetString("RemoverCompromisso_Titulo"), FormatHelper.GetString("Sim"), FormatHelper.GetString("Nao")))
                    return;
                UserDialogs.Instance.ShowLoading(FormatHelper.GetString("Aguarde"));
                // The loading dialog covers the server call; a false result means the removal did
                // not go through, and the user is told there is no connection.
                var removido = await new AgendaMobileService(App.UnitOfWork).RemoverCompromisso(Compromisso.Id);
                UserDialogs.Instance.HideLoading();
                if (!removido)
                {
                    await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("SemInternet"));
                    return;
                }
                // On success every page above the root is closed.
                await PageFactory.PopPagesToRootAsync();
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "RemoverCommandCall", ex);
            }
        }
    }
}
