// Stand-in for the app's server: the agenda. Each user sees an appointment with his own answer
// (Status) and reminder; the owner is its first participant, confirmed. Every change bumps the
// appointment's DataAtualizacao and marks the agenda as pending for the other participants.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Weldelia.Models;
using Weldelia.Models.Agenda;
using Weldelia.Models.Base;

namespace Weldelia.Server
{
    public partial class Api
    {
        private CompromissoModel Compromisso(long id)
        {
            return Store.Compromissos.FirstOrDefault(c => c.Id == id) ?? throw new ApiError("Erro_404");
        }

        /// <summary>The user's row in the appointment (also a removed one), or null.</summary>
        private Convidado Participante(long compromissoId, long usuarioId)
        {
            return Store.Convidados.FirstOrDefault(v => v.CompromissoId == compromissoId && v.UsuarioId == usuarioId);
        }

        /// <summary>The caller's row; only a participant (not removed) may see or change the appointment.</summary>
        private Convidado Participante(CompromissoModel compromisso, Usuario usuario)
        {
            var participante = Participante(compromisso.Id, usuario.Id);
            if (participante == null || participante.Apagado)
                throw new ApiError("SemAcesso");
            return participante;
        }

        private static void SomenteDono(CompromissoModel compromisso, Usuario usuario)
        {
            if (compromisso.UsuarioId != usuario.Id)
                throw new ApiError("SemAcesso");
        }

        /// <summary>The appointment as the participant sees it: his answer, his reminder, his removal.</summary>
        private CompromissoModel Visao(CompromissoModel compromisso, Convidado participante)
        {
            var visao = JsonConvert.DeserializeObject<CompromissoModel>(JsonConvert.SerializeObject(compromisso, Json), Json);
            visao.Status = participante.Status;
            visao.Notificar = participante.Notificar;
            visao.Periodo = participante.Periodo;
            visao.TipoPeriodo = participante.TipoPeriodo;
            visao.Apagado = compromisso.Apagado || participante.Apagado;
            if (participante.DataAtualizacao > visao.DataAtualizacao)
                visao.DataAtualizacao = participante.DataAtualizacao.Value;
            return visao;
        }

        /// <summary>The caller's appointments (also removed ones), as he sees them.</summary>
        private IEnumerable<CompromissoModel> Agenda(Usuario usuario)
        {
            return Store.Convidados.Where(v => v.UsuarioId == usuario.Id)
                .Select(v => Visao(Store.Compromissos.First(c => c.Id == v.CompromissoId), v));
        }

        /// <summary>Counts guests, answers and attachments again and dates the change.</summary>
        private void Recontar(CompromissoModel compromisso, DateTime agora)
        {
            var participantes = Store.Convidados.Where(v => v.CompromissoId == compromisso.Id && !v.Apagado).ToList();
            compromisso.TotalConvidados = participantes.Count;
            compromisso.TotalConfirmados = participantes.Count(v => v.Status == StatusConfirmacaoCompromisso.Confirmado);
            compromisso.TotalPendentes = participantes.Count(v => v.Status == StatusConfirmacaoCompromisso.Pendente);
            compromisso.TotalRecusados = participantes.Count(v => v.Status == StatusConfirmacaoCompromisso.Recusado);
            compromisso.TotalAnexos = Store.CompromissoAnexos.Count(a => a.CompromissoId == compromisso.Id && !a.Apagado);
            compromisso.DataAtualizacao = agora;
            Store.Pendente(ModuloSistema.Agenda, Store.Convidados.Where(v => v.CompromissoId == compromisso.Id).Select(v => v.UsuarioId).Distinct());
        }

        private CompromissoAnexoModel ComAnexo(CompromissoAnexoModel anexo)
        {
            anexo.Anexo = Store.Anexos.FirstOrDefault(a => a.Id == anexo.AnexoId);
            return anexo;
        }

        private void RegistrarAgenda()
        {
            Route("Agenda/ListarCategorias", call =>
            {
                var data = call.Read<ParameterDateModel>().Date;
                return Lista(Store.CompromissoCategorias.Where(c => data == null || c.DataAtualizacao > data));
            });

            Route("Agenda/Salvar", call =>
            {
                var dados = call.Read<CompromissoModel>();
                if (string.IsNullOrWhiteSpace(dados.Titulo))
                    throw new ApiError("TituloObrigatorio");
                if (!Store.CompromissoCategorias.Any(c => c.Id == dados.CompromissoCategoriaId && !c.Apagado))
                    throw new ApiError("CategoriaObrigatoria");
                var agora = Store.Agora();
                CompromissoModel compromisso;
                Convidado dono;
                if (dados.Id == 0)
                {
                    compromisso = new CompromissoModel { Id = Store.NovoId(Store.Compromissos, c => c.Id), UsuarioId = call.Usuario.Id, DataCriacao = agora };
                    Store.Compromissos.Add(compromisso);
                    dono = new Convidado
                    {
                        Id = Store.NovoId(Store.Convidados, v => v.Id),
                        CompromissoId = compromisso.Id,
                        UsuarioId = call.Usuario.Id,
                        Nome = call.Usuario.Nome,
                        Foto = call.Usuario.Foto,
                        Status = StatusConfirmacaoCompromisso.Confirmado
                    };
                    Store.Convidados.Add(dono);
                }
                else
                {
                    compromisso = Compromisso(dados.Id);
                    SomenteDono(compromisso, call.Usuario);
                    dono = Participante(compromisso, call.Usuario);
                }
                compromisso.Titulo = dados.Titulo.Trim();
                compromisso.Descricao = dados.Descricao;
                compromisso.Local = dados.Local;
                compromisso.CompromissoCategoriaId = dados.CompromissoCategoriaId;
                compromisso.DataHoraInicial = dados.DataHoraInicial;
                compromisso.DataHoraFinal = dados.DataHoraFinal;
                compromisso.Apagado = dados.Apagado;
                dono.Notificar = dados.Notificar;
                dono.Periodo = dados.Periodo;
                dono.TipoPeriodo = dados.TipoPeriodo;
                dono.DataAtualizacao = agora;
                Recontar(compromisso, agora);
                return Entity(Visao(compromisso, dono));
            });

            Route("Agenda/Remover", call =>
            {
                var compromisso = Compromisso(call.Read<ParameterIdModel>().Id);
                SomenteDono(compromisso, call.Usuario);
                compromisso.Apagado = true;
                Recontar(compromisso, Store.Agora());
                return Ok();
            });

            Route("Agenda/Listar", call =>
            {
                var data = call.Read<ParameterDateModel>().Date;
                return Lista(Agenda(call.Usuario).Where(c => data == null || c.DataAtualizacao > data));
            });

            Route("Agenda/ListarPorMes", call =>
            {
                var inicio = call.Read<ParameterDateModel>().Date ?? DateTime.UtcNow;
                return Lista(Agenda(call.Usuario).Where(c => c.DataHoraInicial >= inicio && c.DataHoraInicial < inicio.AddMonths(1)));
            });

            Route("Agenda/ListarPorIntervalo", call =>
            {
                var intervalo = call.Read<ParameterDateIntervalModel>();
                return Lista(Agenda(call.Usuario).Where(c => c.DataHoraInicial >= intervalo.DateStart && c.DataHoraInicial <= intervalo.DateEnd));
            });

            Route("Agenda/AtualizarStatus", call =>
            {
                var agora = Store.Agora();
                foreach (var resposta in call.Read<List<CompromissoModel>>())
                {
                    var compromisso = Compromisso(resposta.Id);
                    var participante = Participante(compromisso, call.Usuario);
                    participante.Status = resposta.Status;
                    participante.Notificar = resposta.Notificar;
                    participante.Periodo = resposta.Periodo;
                    participante.TipoPeriodo = resposta.TipoPeriodo;
                    participante.DataAtualizacao = agora;
                    Recontar(compromisso, agora);
                }
                return new ReturnBooleanModel(true) { DateTimeServer = agora };
            });

            Route("Agenda/ListarConvidados", call =>
            {
                var compromisso = Compromisso(call.Read<ParameterIdModel>().Id);
                Participante(compromisso, call.Usuario);
                return Lista(Store.Convidados.Where(v => v.CompromissoId == compromisso.Id).Cast<CompromissoUsuarioModel>());
            });

            Route("Agenda/SalvarConvidados", call =>
            {
                var agora = Store.Agora();
                var salvos = new List<CompromissoUsuarioModel>();
                foreach (var convite in call.Read<List<CompromissoUsuarioModel>>())
                {
                    var compromisso = Compromisso(convite.CompromissoId);
                    SomenteDono(compromisso, call.Usuario);
                    var usuario = Store.Usuarios.FirstOrDefault(u => u.Id == convite.UsuarioId) ?? throw new ApiError("LoginNaoEncontrado");
                    var convidado = Participante(compromisso.Id, usuario.Id);
                    if (convidado == null)
                        Store.Convidados.Add(convidado = new Convidado { Id = Store.NovoId(Store.Convidados, v => v.Id), CompromissoId = compromisso.Id, UsuarioId = usuario.Id });
                    if (convidado.Apagado || convidado.DataAtualizacao == null)
                    {
                        convidado.Nome = usuario.Nome;
                        convidado.Foto = usuario.Foto;
                        convidado.Status = StatusConfirmacaoCompromisso.Pendente;
                        convidado.Apagado = false;
                        convidado.DataAtualizacao = agora;
                        Recontar(compromisso, agora);
                    }
                    salvos.Add(convidado);
                }
                return Lista(salvos);
            });

            Route("Agenda/RemoverConvidados", call =>
            {
                var agora = Store.Agora();
                foreach (var convite in call.Read<List<CompromissoUsuarioModel>>())
                {
                    var compromisso = Compromisso(convite.CompromissoId);
                    SomenteDono(compromisso, call.Usuario);
                    var convidado = Store.Convidados.FirstOrDefault(v => v.Id == convite.Id && v.CompromissoId == compromisso.Id) ?? Participante(compromisso.Id, convite.UsuarioId);
                    if (convidado == null || convidado.UsuarioId == compromisso.UsuarioId)
                        throw new ApiError("SemAcesso");
                    convidado.Apagado = true;
                    convidado.DataAtualizacao = agora;
                    Recontar(compromisso, agora);
                }
                return Ok();
            });

            Route("Agenda/ListarAnexos", call =>
            {
                var compromisso = Compromisso(call.Read<ParameterIdModel>().Id);
                Participante(compromisso, call.Usuario);
                return Lista(Store.CompromissoAnexos.Where(a => a.CompromissoId == compromisso.Id).Select(ComAnexo));
            });

            Route("Agenda/SalvarAnexos", call =>
            {
                var agora = Store.Agora();
                var salvos = new List<CompromissoAnexoModel>();
                foreach (var dados in call.Read<List<CompromissoAnexoModel>>())
                {
                    var compromisso = Compromisso(dados.CompromissoId);
                    Participante(compromisso, call.Usuario);
                    if (string.IsNullOrWhiteSpace(dados.Nome))
                        throw new ApiError("NomeObrigatorio");
                    CompromissoAnexoModel anexo;
                    if (dados.Id == 0)
                    {
                        if (!Store.Anexos.Any(a => a.Id == dados.AnexoId))
                            throw new ApiError("Erro_404");
                        Store.CompromissoAnexos.Add(anexo = new CompromissoAnexoModel { Id = Store.NovoId(Store.CompromissoAnexos, a => a.Id), CompromissoId = compromisso.Id, UsuarioId = call.Usuario.Id, AnexoId = dados.AnexoId });
                    }
                    else
                    {
                        anexo = Store.CompromissoAnexos.FirstOrDefault(a => a.Id == dados.Id && a.CompromissoId == compromisso.Id) ?? throw new ApiError("Erro_404");
                        if (anexo.UsuarioId != call.Usuario.Id && compromisso.UsuarioId != call.Usuario.Id)
                            throw new ApiError("SemAcesso");
                    }
                    anexo.Nome = dados.Nome.Trim();
                    anexo.DataAtualizacao = agora;
                    Recontar(compromisso, agora);
                    salvos.Add(ComAnexo(anexo));
                }
                return Lista(salvos);
            });

            Route("Agenda/RemoverAnexos", call =>
            {
                var agora = Store.Agora();
                foreach (var dados in call.Read<List<CompromissoAnexoModel>>())
                {
                    var compromisso = Compromisso(dados.CompromissoId);
                    Participante(compromisso, call.Usuario);
                    var anexo = Store.CompromissoAnexos.FirstOrDefault(a => a.Id == dados.Id && a.CompromissoId == compromisso.Id) ?? throw new ApiError("Erro_404");
                    if (anexo.UsuarioId != call.Usuario.Id && compromisso.UsuarioId != call.Usuario.Id)
                        throw new ApiError("SemAcesso");
                    anexo.Apagado = true;
                    anexo.DataAtualizacao = agora;
                    Recontar(compromisso, agora);
                }
                return Ok();
            });
        }
    }
}
