// Stand-in for the app's server: the company and configuration endpoints.
using System;
using System.Collections.Generic;
using System.Linq;
using Weldelia.Models.Base;
using Weldelia.Models.Configuracao;
using Weldelia.Models.Usuario;

namespace Weldelia.Server
{
    public partial class Api
    {
        private void RegistrarConfiguracao()
        {
            Publica("Empresa/ObterPorNamespace", call =>
            {
                var parametro = call.Read<ParameterStringModel>();
                if (!string.Equals(parametro.Keyword, Store.Empresa.Namespace, StringComparison.OrdinalIgnoreCase))
                    throw new ApiError("EmpresaNaoEncontrada");
                return Entity(Store.Empresa);
            });

            Publica("Configuracao/Ping", call => Ok());

            Publica("Configuracao/ObterConfiguracao", call => Entity(Store.Configuracao));

            Publica("Configuracao/ListarEstados", call => Lista(Store.Estados.Where(e => e.Pais == call.Read<ParameterStringModel>().Keyword)));

            Publica("Configuracao/ListarCidades", call =>
            {
                var config = call.Read<ListConfigModel<CidadeModel>>();
                var cidades = Store.Cidades.Where(c => c.EstadoId == config.ObjectFilter.EstadoId
                    && (string.IsNullOrEmpty(config.Keyword) || c.Nome.IndexOf(config.Keyword, StringComparison.OrdinalIgnoreCase) >= 0)).OrderBy(c => c.Nome).ToList();
                return Lista(cidades.Skip(config.FirstRecord).Take(config.RecordsPerPage > 0 ? config.RecordsPerPage : cidades.Count), cidades.Count);
            });

            Route("Configuracao/ListarCamposAdicionais", call =>
            {
                var data = call.Read<ParameterDateModel>().Date;
                return Lista(Store.Empresa.CamposAdicionais.Where(c => data == null || c.DataAtualizacao > data));
            });

            Route("Configuracao/ListarCadastrosAdicionais", call =>
            {
                var data = call.Read<ParameterDateModel>().Date;
                return Lista(Store.Empresa.CadastrosAdicionais.Where(c => data == null || c.DataAtualizacao > data || c.Itens.Any(i => i.DataAtualizacao > data)));
            });

            Route("Configuracao/ListarSincronizacaoPendente", call =>
            {
                var pendencias = new UsuarioSincronizacaoModel(call.Usuario.Id);
                if (Store.Pendentes.Remove(call.Usuario.Id, out var modulos))
                    pendencias.ModulosPendentes = modulos.ToList();
                return Entity(pendencias);
            });

            Route("Configuracao/TestarHub", call => Ok(Hub.EnviarConexao(call.Read<ParameterStringModel>().Keyword, "Pong")));

            Publica("Configuracao/EnviarErros", call =>
            {
                var erros = call.Read<List<ErroMobileModel>>();
                Store.Erros.AddRange(erros);
                foreach (var erro in erros)
                    Console.WriteLine($"app error: {erro.Classe}.{erro.Metodo}: {erro.Erro}");
                return Ok();
            });
        }
    }
}
