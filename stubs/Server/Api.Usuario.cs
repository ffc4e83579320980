// Stand-in for the app's server: sign-in, registration and the signed-in user's profile.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Weldelia.Models;
using Weldelia.Models.CampoAdicional;
using Weldelia.Models.Usuario;

namespace Weldelia.Server
{
    public partial class Api
    {
        private Usuario PorEmail(string email)
        {
            return Store.Usuarios.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private SessionModel NovaSessao(Usuario usuario, string versao, string cultura)
        {
            var token = Guid.NewGuid().ToString("N");
            Store.Sessoes[token] = usuario.Id;
            return new SessionModel { Token = token, UserId = usuario.Id, EmpresaId = Store.Empresa.Id, Versao = versao, CultureInfo = cultura };
        }

        /// <summary>The profile the app sees: the user without the password.</summary>
        private static UsuarioPerfilModel Perfil(Usuario usuario)
        {
            var perfil = JsonConvert.DeserializeObject<UsuarioPerfilModel>(JsonConvert.SerializeObject(usuario, Json), Json);
            perfil.CamposAdicionais = usuario.CamposAdicionais?.ToList() ?? new List<CampoAdicionalUsuarioModel>();
            return perfil;
        }

        private void SalvarCampos(Usuario usuario, IEnumerable<CampoAdicionalUsuarioModel> campos)
        {
            var atuais = usuario.CamposAdicionais?.ToList() ?? new List<CampoAdicionalUsuarioModel>();
            foreach (var campo in campos ?? Enumerable.Empty<CampoAdicionalUsuarioModel>())
            {
                var atual = atuais.FirstOrDefault(c => c.CampoAdicionalId == campo.CampoAdicionalId);
                if (atual == null)
                    atuais.Add(atual = new CampoAdicionalUsuarioModel { Id = Store.NovoId(Store.Usuarios.SelectMany(u => u.CamposAdicionais ?? new List<CampoAdicionalUsuarioModel>()).Concat(atuais), c => c.Id), CampoAdicionalId = campo.CampoAdicionalId, UsuarioId = usuario.Id });
                atual.Valor = campo.Valor;
                atual.Apagado = campo.Apagado;
                atual.DataAtualizacao = Store.Agora();
            }
            usuario.CamposAdicionais = atuais;
        }

        private void RegistrarUsuario()
        {
            Publica("Usuario/Login", call =>
            {
                var login = call.Read<LoginModel>();
                if (!string.Equals(login.Namespace, Store.Empresa.Namespace, StringComparison.OrdinalIgnoreCase))
                    throw new ApiError("Erro_Login_01");
                var usuario = PorEmail(login.Email) ?? throw new ApiError("Erro_Login_02");
                if (usuario.Senha != login.Senha)
                    throw new ApiError("Erro_Login_03");
                usuario.DeviceToken = login.DeviceToken;
                usuario.DeviceOS = login.DeviceOS;
                usuario.LoginAutomatico = login.LoginAutomatico;
                return Entity(NovaSessao(usuario, login.Versao, login.CultureInfo));
            });

            Publica("Usuario/Cadastrar", call =>
            {
                if (call.Empresa == null)
                    throw new ApiError("EmpresaNaoEncontrada");
                var cadastro = call.Read<UsuarioCadastroModel>();
                if (string.IsNullOrWhiteSpace(cadastro.Nome) || string.IsNullOrWhiteSpace(cadastro.Email) || string.IsNullOrEmpty(cadastro.Senha))
                    throw new ApiError("Nome, e-mail e senha são obrigatórios.");
                if (PorEmail(cadastro.Email) != null)
                    throw new ApiError("Este e-mail já está cadastrado.");
                var agora = Store.Agora();
                var usuario = new Usuario
                {
                    Id = Store.NovoId(Store.Usuarios, u => u.Id),
                    Nome = cadastro.Nome,
                    Apelido = cadastro.Apelido,
                    Email = cadastro.Email.Trim(),
                    Telefone = cadastro.Telefone,
                    Senha = cadastro.Senha,
                    DeviceId = cadastro.DeviceId,
                    DeviceModel = cadastro.DeviceModel,
                    DeviceOS = cadastro.DeviceOS,
                    DeviceToken = cadastro.DeviceToken,
                    LoginAutomatico = cadastro.LoginAutomatico,
                    DataCriacao = agora,
                    DataAtualizacao = agora
                };
                Store.Usuarios.Add(usuario);
                SalvarCampos(usuario, cadastro.CamposAdicionais);
                return Entity(NovaSessao(usuario, cadastro.Versao, cadastro.CultureInfo));
            });

            Publica("Usuario/RecuperarSenha", call =>
            {
                var pedido = call.Read<RecuperarSenhaModel>();
                var usuario = PorEmail(pedido.Email) ?? throw new ApiError("LoginNaoEncontrado");
                usuario.Senha = Guid.NewGuid().ToString("N").Substring(0, 8);
                Console.WriteLine($"e-mail to {usuario.Email}: Sua nova senha: {usuario.Senha}");
                return Ok();
            });

            Route("Usuario/ObterPerfil", call => Entity(Perfil(call.Usuario)));

            Route("Usuario/SalvarPerfilModel", call =>
            {
                var perfil = call.Read<UsuarioPerfilModel>();
                var usuario = call.Usuario;
                if (string.IsNullOrWhiteSpace(perfil.Nome) || string.IsNullOrWhiteSpace(perfil.Email))
                    throw new ApiError("Nome e e-mail são obrigatórios.");
                var outro = PorEmail(perfil.Email);
                if (outro != null && outro != usuario)
                    throw new ApiError("Este e-mail já está cadastrado.");
                usuario.Nome = perfil.Nome;
                usuario.Email = perfil.Email.Trim();
                usuario.Apelido = perfil.Apelido;
                usuario.Telefone = perfil.Telefone;
                usuario.DataNascimento = perfil.DataNascimento;
                usuario.EstadoId = perfil.EstadoId;
                usuario.Estado = Store.Estados.FirstOrDefault(e => e.Id == perfil.EstadoId)?.Nome;
                usuario.CidadeId = perfil.CidadeId;
                usuario.Cidade = Store.Cidades.FirstOrDefault(c => c.Id == perfil.CidadeId)?.Nome;
                usuario.Foto = perfil.Foto;
                usuario.FotoMobile = perfil.FotoMobile;
                usuario.Status = perfil.Status;
                usuario.Mensagem = perfil.Mensagem;
                SalvarCampos(usuario, perfil.CamposAdicionais);
                usuario.DataAtualizacao = Store.Agora();
                return Entity(Perfil(usuario));
            });

            Route("Usuario/AlterarSenha", call =>
            {
                var senhas = call.Read<AlterarSenhaModel>();
                if (call.Usuario.Senha != senhas.SenhaAntiga)
                    throw new ApiError("SenhaInvalida");
                if (string.IsNullOrEmpty(senhas.SenhaNova))
                    throw new ApiError("SenhasObrigatorias");
                call.Usuario.Senha = senhas.SenhaNova;
                return Ok();
            });
        }
    }
}
