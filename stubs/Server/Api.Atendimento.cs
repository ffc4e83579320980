// Stand-in for the app's server: support tickets (open, cancel, list) and their subjects.
using System;
using System.Linq;
using Weldelia.Models;
using Weldelia.Models.Atendimento;
using Weldelia.Models.Base;

namespace Weldelia.Server
{
    public partial class Api
    {
        /// <summary>The ticket as the app sees it (only its DataMembers travel).</summary>
        private static AtendimentoModel ParaApp(Atendimento atendimento)
        {
            return new AtendimentoModel
            {
                Id = atendimento.Id,
                Assunto = atendimento.Assunto,
                Status = atendimento.Status,
                DataCriacao = atendimento.DataCriacao,
                DataAtualizacao = atendimento.DataAtualizacao
            };
        }

        /// <summary>Tells the user's app its tickets changed: at once when online, else on its next pending sync.</summary>
        private void AvisarAtendimento(long usuarioId)
        {
            if (Hub.Online(usuarioId))
                Hub.Enviar(usuarioId, "NotificarAtendimento");
            else
                Store.Pendente(ModuloSistema.Atendimento, new[] { usuarioId });
        }

        private void RegistrarAtendimento()
        {
            Route("Atendimento/ListarAssuntos", call =>
            {
                var data = call.Read<ParameterDateModel>().Date;
                return Lista(Store.AtendimentoAssuntos.Where(a => data == null || a.DataAtualizacao > data));
            });

            Route("Atendimento/Listar", call =>
            {
                var data = call.Read<ParameterDateModel>().Date;
                return Lista(Store.Atendimentos.Where(a => a.UsuarioId == call.Usuario.Id && (data == null || a.DataAtualizacao > data)).OrderBy(a => a.DataCriacao).Select(ParaApp));
            });

            Route("Atendimento/Adicionar", call =>
            {
                var assunto = Store.AtendimentoAssuntos.FirstOrDefault(a => a.Id == call.Read<ParameterIdModel>().Id && !a.Apagado)
                    ?? throw new ApiError("Assunto não encontrado.");
                var agora = Store.Agora();
                var atendimento = new Atendimento
                {
                    Id = Store.NovoId(Store.Atendimentos, a => a.Id),
                    UsuarioId = call.Usuario.Id,
                    AssuntoId = assunto.Id,
                    Assunto = assunto.Nome,
                    Status = StatusAtendimento.Novo,
                    DataCriacao = agora,
                    DataAtualizacao = agora
                };
                Store.Atendimentos.Add(atendimento);
                AvisarAtendimento(call.Usuario.Id);
                return Entity(ParaApp(atendimento));
            });

            Route("Atendimento/Cancelar", call =>
            {
                var parametro = call.Read<ParameterIdStringModel>();
                var atendimento = Store.Atendimentos.FirstOrDefault(a => a.Id == parametro.Id && a.UsuarioId == call.Usuario.Id)
                    ?? throw new ApiError("Atendimento não encontrado.");
                if (atendimento.Status == StatusAtendimento.Finalizado || atendimento.Status == StatusAtendimento.Cancelado)
                    throw new ApiError("AtendimentoFinalizadoCancelado");
                atendimento.Status = StatusAtendimento.Cancelado;
                atendimento.MotivoCancelamento = parametro.Message;
                atendimento.DataAtualizacao = Store.Agora();
                AvisarAtendimento(call.Usuario.Id);
                return Ok();
            });
        }
    }
}
