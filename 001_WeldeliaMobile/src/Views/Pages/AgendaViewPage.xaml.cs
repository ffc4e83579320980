/*
 * Detail page for one agenda appointment, bound to an AgendaTabVisualizarViewModel. Whenever the
 * binding context changes it builds the toolbar from the model's Compromisso. It also subscribes
 * so the toolbar is rebuilt each time that property changes later. ConfiguraMenu picks toolbar
 * actions from the appointment's confirmation status and from whether the session user owns it,
 * and wires each action to a view-model command. Pressing back calls Destroy on the view model
 * before the default back navigation.
 */
using DLToolkit.PageFactory;
using System;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.ViewModels;
using Weldelia.Models;

namespace Weldelia.Mobile.Views.Pages
{
    /// <summary>
    /// Pagina de visualizar o compromisso na Agenda
    /// </summary>
    public partial class AgendaViewPage : ContentPage, IBasePage<AgendaTabVisualizarViewModel>
    {
        /// <summary>
        /// Construtor de pagina concreta
        /// </summary>
        public AgendaViewPage()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Ao mudar o contexto de ligacao da pagina
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var model = this.GetPageModel();

            // Covers a Compromisso already loaded when the context arrives; later loads go through
            // the handler below.
            if (model.Compromisso != null)
            {
                ConfiguraMenu(model.Compromisso);
            }

            model.PropertyChanged += (sender, args) =>
            {
                // Reacts only to the Compromisso property; a null sender or null Compromisso makes
                // ConfiguraMenu return without touching the toolbar.
                if (args.PropertyName == "Compromisso")
                {
                    var mdl = sender as AgendaTabVisualizarViewModel;
                    ConfiguraMenu(mdl?.Compromisso);
                }
            };
        }

        /// <summary>
        /// Quando pressionar o botao de voltar
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            var model = this.GetPageModel();
            // The null-conditional call skips Destroy when no model is bound, and the default back
            // behavior still runs.
            model?.Destroy();

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Configura o item de menu para o Compromisso
        /// </summary>
        /// <param name="item">item relativo</param>
        private void ConfiguraMenu(CompromissoMobileModel item)
        {
            // A null appointment leaves the current toolbar unchanged.
            if (item == null)
            {
                return;
            }

            // The rebuild is queued on the main thread, so the toolbar is touched on the UI thread
            // whatever thread raised PropertyChanged.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Clearing first means a rebuild after a status change replaces the old
                    // actions instead of adding to them.
                    ToolbarItems.Clear();

                    //Editar
                    if (item.UsuarioId == new ConfiguracaoMobileService(App.UnitOfWork).Sessao.UserId)
                    {
                        // Edit is offered only when the appointment's UsuarioId equals the session
                        // user's id, read from a fresh ConfiguracaoMobileService; this check does
                        // not depend on status.
                        var acEditar = new ToolbarItem()
                        {
                            Text = FormatHelper.GetString("EditarCompromisso"),
                            Command = this.GetPageModel().EditarCommand,
                            Icon = (FileImageSource)"edit"
                        };

                        ToolbarItems.Add(acEditar);
                    }

                    // A pending appointment gets both Accept and Reject. For example, a pending
                    // appointment owned by the session user shows Edit, Accept, Reject.
                    if (item.Status == StatusConfirmacaoCompromisso.Pendente)
                    {
                        var acAceitar = new ToolbarItem()
                        {
                            Text = FormatHelper.GetString("AceitarCompromisso"),
                            Command = this.GetPageModel().AceitarCommand,
                            Icon = (FileImageSource)"confirmed"
                        };

                        var acRecusar = new ToolbarItem()
                        {
                            Text = FormatHelper.GetString("RecusarCompromisso"),
                            Command = this.GetPageModel().RecusarCommand,
                            Icon = (FileImageSource)"recused"
                        };

                        ToolbarItems.Add(acAceitar);
                        ToolbarItems.Add(acRecusar);
                    }

                    // Once accepted, Settings is the only status action added.
                    if (item.Status == StatusConfirmacaoCompromisso.Aceito)
                    {
                        var acConfigurar = new ToolbarItem()
                        {
                            Text = FormatHelper.GetString("Configuracoes"),
                            Command = this.GetPageModel().ConfigurarCommand,
                            Icon = (FileImageSource)"config"
                        };

                        ToolbarItems.Add(acConfigurar);
                    }

                    // A refused appointment can still be accepted, and its owner may also remove
                    // it; an owner therefore sees Edit, Accept, Remove in that order.
                    if (item.Status == StatusConfirmacaoCompromisso.Recusado)
                    {
                        var acAceitar = new ToolbarItem()
                        {
                            Text = FormatHelper.GetString("AceitarCompromisso"),
                            Command = this.GetPageModel().AceitarCommand,
                            Icon = (FileImageSource)"confirmed"
                        };

                        ToolbarItems.Add(acAceitar);

                        if (item.UsuarioId == new ConfiguracaoMobileService(App.UnitOfWork).Sessao.UserId)
                        {
                            var acRemover = new ToolbarItem()
                            {
                                Text = FormatHelper.GetString("RemoverCompromisso"),
                                Command = this.GetPageModel().RemoverCommand,
                                Icon = (FileImageSource)"delete"
                            };

                            ToolbarItems.Add(acRemover);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while building the menu goes to ErrorHelper.TratarErro with the
                    // page and the method name, so the exception does not escape the queued
                    // action.
                    ErrorHelper.TratarErro(this, "ConfiguraMenu", ex, false);
                }
            });
        }
    }
}
