// Stand-in for the app's server: events (list, comments, attendance).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Weldelia.Models;
using Weldelia.Models.Base;
using Weldelia.Models.Evento;

namespace Weldelia.Server
{
    public partial class Api
    {
        private EventoMobileModel Evento(long id)
        {
            return Store.Eventos.FirstOrDefault(e => e.Id == id && !e.Apagado) ?? throw new ApiError("Evento não encontrado.");
        }

        /// <summary>The event as the caller sees it: whether the caller attends, and the caller's attendance row.</summary>
        private EventoMobileModel EventoParaUsuario(EventoMobileModel evento, long usuarioId)
        {
            var copia = JsonConvert.DeserializeObject<EventoMobileModel>(JsonConvert.SerializeObject(evento, Json), Json);
            copia.MeuStatus = Store.EventoUsuarios.FirstOrDefault(u => u.EventoId == evento.Id && u.Id == usuarioId);
            copia.Confirmado = copia.MeuStatus != null && !copia.MeuStatus.Apagado;
            return copia;
        }

        /// <summary>Bumps the event and tells every user's app the events changed (at once when online, else on the next pending sync).</summary>
        private void EventoAlterado(EventoMobileModel evento)
        {
            evento.DataAtualizacao = Store.Agora();
            foreach (var usuario in Store.Usuarios)
            {
                if (Hub.Online(usuario.Id))
                    Hub.Enviar(usuario.Id, "NotificarEvento");
                else
                    Store.Pendente(ModuloSistema.Evento, new[] { usuario.Id });
            }
        }

        private void RegistrarEvento()
        {
            Route("Evento/Listar", call =>
            {
                var data = call.Read<ParameterDateModel>().Date;
                return Lista(Store.Eventos.Where(e => data == null || e.DataAtualizacao > data).OrderBy(e => e.Data).Select(e => EventoParaUsuario(e, call.Usuario.Id)));
            });

            Route("Evento/ListarUltimosComentarios", call =>
            {
                var parametro = call.Read<ParameterIdDateModel>();
                return Lista(Store.EventoComentarios.Where(c => c.EventoId == parametro.Id && (parametro.Date == null || c.DataAtualizacao > parametro.Date)).OrderBy(c => c.DataCriacao));
            });

            Route("Evento/ListarUltimosUsuarios", call =>
            {
                var parametro = call.Read<ParameterIdDateModel>();
                return Lista(Store.EventoUsuarios.Where(u => u.EventoId == parametro.Id && (parametro.Date == null || u.DataAtualizacao > parametro.Date)).OrderBy(u => u.DataAtualizacao));
            });

            Route("Evento/EnviarComentario", call =>
            {
                var comentario = call.Read<EventoComentarioModel>();
                var evento = Evento(comentario.EventoId);
                if (string.IsNullOrWhiteSpace(comentario.Texto))
                    throw new ApiError("Escreva um comentário.");
                var agora = Store.Agora();
                Store.EventoComentarios.Add(new EventoComentarioModel
                {
                    Id = Store.NovoId(Store.EventoComentarios, c => c.Id),
                    EventoId = evento.Id,
                    UsuarioId = call.Usuario.Id,
                    Usuario = call.Usuario.Nome,
                    Foto = call.Usuario.FotoMobile,
                    Texto = comentario.Texto,
                    DataCriacao = agora,
                    DataAtualizacao = agora
                });
                evento.TotalComentarios++;
                EventoAlterado(evento);
                return Ok();
            });

            Route("Evento/RemoverComentario", call =>
            {
                var id = call.Read<ParameterIdModel>().Id;
                var comentario = Store.EventoComentarios.FirstOrDefault(c => c.Id == id && !c.Apagado) ?? throw new ApiError("Comentário não encontrado.");
                if (comentario.UsuarioId != call.Usuario.Id)
                    throw new ApiError("SemAcesso");
                comentario.Apagado = true;
                comentario.DataAtualizacao = Store.Agora();
                var evento = Evento(comentario.EventoId);
                evento.TotalComentarios--;
                EventoAlterado(evento);
                return Ok();
            });

            Route("Evento/AtualizarStatus", call =>
            {
                foreach (var status in call.Read<List<EventoUsuarioModel>>())
                {
                    var evento = Evento(status.EventoId);
                    if (!evento.PermiteConfirmacao)
                        throw new ApiError("Este evento não aceita confirmação.");
                    var agora = Store.Agora();
                    var presenca = Store.EventoUsuarios.FirstOrDefault(u => u.EventoId == evento.Id && u.Id == call.Usuario.Id);
                    if (presenca == null)
                        Store.EventoUsuarios.Add(presenca = new EventoUsuarioModel { EventoId = evento.Id, Id = call.Usuario.Id, DataCriacao = agora });
                    presenca.Usuario = call.Usuario.Nome;
                    presenca.Foto = call.Usuario.FotoMobile;
                    presenca.Apagado = status.Apagado;
                    presenca.Convidados = status.Apagado || !evento.PermiteConvidados ? 0 : status.Convidados;
                    presenca.Sincronizado = true;
                    presenca.DataAtualizacao = agora;

                    var presentes = Store.EventoUsuarios.Where(u => u.EventoId == evento.Id && !u.Apagado).ToList();
                    evento.TotalConfirmados = presentes.Count;
                    evento.TotalConvidados = presentes.Sum(u => u.Convidados ?? 0);
                    EventoAlterado(evento);
                }
                return Ok();
            });
        }
    }
}
