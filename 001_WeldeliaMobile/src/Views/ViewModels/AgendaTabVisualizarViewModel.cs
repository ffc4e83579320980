/*
 * Shows one appointment (a CompromissoMobileModel) and offers commands to edit it, configure it,
 * remove it, or accept or decline it. Init must run first: it stores the appointment that every
 * command reads and registers this view model as an agenda observer. Destroy unregisters it. While
 * registered, UpdateItem and UpdateList replace the shown appointment with a newer copy that has
 * the same Id. Every command works on whatever object Compromisso holds when it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DLToolkit.PageFactory;
using Xamarin.Forms;
using System.Windows.Input;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Acr.UserDialogs;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Models;

namespace Weldelia.Mobile.Views.ViewModels
{
    public class AgendaTabVisualizarViewModel : BasePageModel, IAgendaObserver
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
        public ICommand EditarCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField(value); }
        }
        public ICommand ConfigurarCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField(value); }
        }
        public ICommand RemoverCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField(value); }
        }
        public ICommand AceitarCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField(value); }
        }
        public ICommand RecusarCommand
        {
            get { return GetField<ICommand>(); }
            set { SetField(value); }
        }

        public CompromissoMobileModel Compromisso
        {
            get { return GetField<CompromissoMobileModel>(); }
            set { SetField(value); }
        }

        public AgendaTabVisualizarViewModel()
        {
            Icone = "menu_agenda";
            Titulo = FormatHelper.GetString("Compromisso");
            EditarCommand = new PageFactoryCommand(EditarCommandCall);
            ConfigurarCommand = new PageFactoryCommand(ConfigurarCommandCall);
            RemoverCommand = new PageFactoryCommand(RemoverCommandCall);
            AceitarCommand = new PageFactoryCommand(AceitarCommandCall);
            RecusarCommand = new PageFactoryCommand(RecusarCommandCall);

        }

        /// <summary>
        /// Without this call Compromisso stays null and the commands have no appointment to act on.
        /// </summary>
        public void Init(CompromissoMobileModel model)
        {
            Compromisso = model;
            AgendaMobileService.RegistrarObservador(this);
        }

        /// <summary>
        /// Call this when the view goes away so the service stops notifying this instance.
        /// </summary>
        public void Destroy()
        {
            AgendaMobileService.RemoverObservador(this);
        }

        void EditarCommandCall()
        {
            // Opens a fresh edit page and hands it the same appointment object, with false as the
            // second Init argument.
            PageFactory.GetPageAsNewInstance<AgendaEditViewModel>().PushPage().SendActionToPageModel<AgendaEditViewModel>(v =>
            {
                v.Init(Compromisso, false);
            });
        }

        void ConfigurarCommandCall()
        {
            PageFactory.GetPageAsNewInstance<AgendaConfigViewModel>().PushPage().SendActionToPageModel<AgendaConfigViewModel>(v =>
            {
                v.Init(Compromisso, false);
            });
        }

        /// <summary>
        /// Nothing changes until the user confirms. The outer catch covers only showing the dialog;
        /// the OnConfirm callback runs later and has its own handler.
        /// </summary>
        void RemoverCommandCall()
        {
            try
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    CancelText = FormatHelper.GetString("Nao"),
                    OkText = FormatHelper.GetString("Sim"),
                    Title = FormatHelper.GetString("RemoverCompromisso_Titulo"),
                    Message = FormatHelper.GetString("RemoverCompromisso_Mensagem"),
                    OnConfirm = async (b) =>
                    {
                        // Cancel returns here, so nothing is saved.
                        if (!b) return;

                        try
                        {
                            // Removal is a soft delete: the appointment is flagged Apagado and
                            // saved like any other change. After the save, the navigation stack
                            // returns to the root page, because this appointment should no longer
                            // be shown.
                            using (var servico = new AgendaMobileService(App.UnitOfWork))
                            {
                                Compromisso.Apagado = true;
                                await servico.SalvarCompromisso(Compromisso);
                                await PageFactory.PopPagesToRootAsync();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.TratarErro(this, "Remover", ex);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Remover", ex);
            }
        }

        void AceitarCommandCall()
        {
            // The status is updated before the configuration page opens, so that page receives the
            // appointment after the update call.
            new AgendaMobileService(App.UnitOfWork).AtualizarStatus(Compromisso, StatusConfirmacaoCompromisso.Confirmado);
            PageFactory.GetPageAsNewInstance<AgendaConfigViewModel>().PushPage().SendActionToPageModel<AgendaConfigViewModel>(v =>
            {
                v.Init(Compromisso, false);
            });
        }

        void RecusarCommandCall()
        {
            // Unlike accepting, declining updates the status and stays on this page.
            new AgendaMobileService(App.UnitOfWork).AtualizarStatus(Compromisso, StatusConfirmacaoCompromisso.Recusado);
        }

        #region IAgendaObserver implementation

        public void UpdateItem(CompromissoMobileModel item)
        {
            // Notifications that arrive before Init, or that carry null, are ignored.
            if (Compromisso == null || item == null) return;
            if (item.Id == Compromisso.Id)
            {
                // The whole object is replaced, not merged, so a bound view refreshes from the new
                // instance.
                Compromisso = item;
            }
        }

        public void UpdateList(IList<CompromissoMobileModel> lista)
        {
            // An empty list leaves the current appointment unchanged. When the list has several
            // items with the same Id, the first one wins.
            if (Compromisso == null || !lista.Any()) return;
            var item = lista.FirstOrDefault(p => p.Id == Compromisso.Id);
            if (item == null) return;
            Compromisso = item;
        }

        /// <summary>
        /// Updates about users and attachments of an appointment do not affect this view model, so
        /// these overloads do nothing.
        /// </summary>
        public void UpdateItem(CompromissoUsuarioMobileModel item)
        {
        }

        public void UpdateList(IList<CompromissoUsuarioMobileModel> lista)
        {
        }

        public void UpdateItem(CompromissoAnexoMobileModel item)
        {
        }

        public void UpdateList(IList<CompromissoAnexoMobileModel> lista)
        {
        }
        #endregion
    }
}
