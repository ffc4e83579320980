// Stand-in for the app's server: the company and configuration endpoints.
using System;
using System.Collections.Generic;
using System.Linq;
using Weldelia.Models.Base;
using Weldelia.Models.Configuracao;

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

            Publica("Configuracao/EnviarErros", call =>
            {
                Store.Erros.AddRange(call.Read<List<ErroMobileModel>>());
                return Ok();
            });
        }
    }
}
