/*
 * Declares notification scheduling at a DateTime, immediate display, opening, and cancellation by
 * ModuloSistema plus id, with agendado defaulting to false.
 */
using System;
using Weldelia.Models;
using Weldelia.Models.Notificacao;

namespace Weldelia.Mobile.DependencyServices
{
    public interface INoticationService
    {
        void Schedule(WeldeliaNotificacaoModel notificacao, DateTime data);
        void Show(WeldeliaNotificacaoModel notificacao);
        void Cancel(ModuloSistema modulo, int id, bool agendado = false);
        void OpenNotication(WeldeliaNotificacaoModel notificacao);
    }
}
