// Stand-in for the app's server: people of the company (search, profile, likes), favourites and blocks.
using System;
using System.Collections.Generic;
using System.Linq;
using Weldelia.Models.Base;
using Weldelia.Models.Usuario;

namespace Weldelia.Server
{
    public partial class Api
    {
        /// <summary>True when either user blocked the other.</summary>
        public bool Bloqueado(long usuarioId, long outroId)
        {
            return Store.Bloqueios.Any(b => !b.Apagado && ((b.UsuarioId == usuarioId && b.UsuarioBloqueadoId == outroId) || (b.UsuarioId == outroId && b.UsuarioBloqueadoId == usuarioId)));
        }

        private Usuario OutroUsuario(long id, Usuario chamador)
        {
            var usuario = Store.Usuarios.FirstOrDefault(u => u.Id == id);
            if (usuario == null || usuario == chamador)
                throw new ApiError("Usuário não encontrado.");
            return usuario;
        }

        /// <summary>A user as the caller sees them: the caller's like, the likes counted, online from the hub.</summary>
        private UsuarioModel UsuarioMobile(Usuario usuario, Usuario chamador)
        {
            var modelo = new UsuarioModel
            {
                Id = usuario.Id,
                Nome = usuario.Nome,
                Foto = usuario.Foto,
                FotoMobile = usuario.FotoMobile,
                Localizacao = string.Join(", ", new[] { usuario.Cidade, usuario.Estado }.Where(t => !string.IsNullOrEmpty(t))),
                Mensagem = usuario.Mensagem,
                OnLine = Hub.Online(usuario.Id),
                DataAtualizacao = usuario.DataAtualizacao,
                Sincronizado = true,
                Gostei = Store.Gosteis.Any(g => g.UsuarioId == chamador.Id && g.UsuarioGostadoId == usuario.Id),
                TotalGostei = Store.Gosteis.Count(g => g.UsuarioGostadoId == usuario.Id)
            };
            if ((usuario.Latitude != 0 || usuario.Longitude != 0) && (chamador.Latitude != 0 || chamador.Longitude != 0))
                modelo.Distancia = (decimal)Math.Round(Distancia(chamador.Latitude, chamador.Longitude, usuario.Latitude, usuario.Longitude), 1);
            return modelo;
        }

        /// <summary>Kilometres between two points (haversine).</summary>
        private static double Distancia(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            double Radianos(double graus) => graus * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Radianos(latitude2 - latitude1) / 2), 2)
                + Math.Cos(Radianos(latitude1)) * Math.Cos(Radianos(latitude2)) * Math.Pow(Math.Sin(Radianos(longitude2 - longitude1) / 2), 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static IEnumerable<T> Pagina<T>(IList<T> lista, ListConfigModel<UsuarioModel> config)
        {
            return lista.Skip(config.FirstRecord).Take(config.RecordsPerPage > 0 ? config.RecordsPerPage : lista.Count);
        }

        private void RegistrarPessoas()
        {
            // The people of the company but the caller and those blocked either way, nearest first,
            // then by name; the keyword matches the name or the e-mail.
            Route("Usuario/ListarMobile", call =>
            {
                var config = call.Read<ListConfigModel<UsuarioModel>>();
                var palavra = config.Keyword?.Trim();
                var usuarios = Store.Usuarios
                    .Where(u => u != call.Usuario && !Bloqueado(call.Usuario.Id, u.Id)
                        && (string.IsNullOrEmpty(palavra) || (u.Nome ?? string.Empty).IndexOf(palavra, StringComparison.OrdinalIgnoreCase) >= 0
                            || (u.Email ?? string.Empty).IndexOf(palavra, StringComparison.OrdinalIgnoreCase) >= 0))
                    .Select(u => UsuarioMobile(u, call.Usuario))
                    .OrderBy(u => u.Distancia == 0 ? decimal.MaxValue : u.Distancia).ThenBy(u => u.Nome).ToList();
                return Lista(Pagina(usuarios, config), usuarios.Count);
            });

            Route("Usuario/ObterMobile", call => Entity(UsuarioMobile(Store.Usuarios.FirstOrDefault(u => u.Id == call.Id) ?? throw new ApiError("Usuário não encontrado."), call.Usuario)));

            // Who likes the user of ObjectFilter.Id, the latest first; RecordCount is the total.
            Route("Usuario/ListarGostei", call =>
            {
                var config = call.Read<ListConfigModel<UsuarioModel>>();
                var gosteis = Store.Gosteis.Where(g => g.UsuarioGostadoId == config.ObjectFilter?.Id).OrderByDescending(g => g.DataGostei)
                    .Join(Store.Usuarios, g => g.UsuarioId, u => u.Id, (g, u) => new UsuarioGosteiModel { Id = u.Id, Nome = u.Nome, Foto = u.FotoMobile, DataGostei = g.DataGostei }).ToList();
                return Lista(Pagina(gosteis, config), gosteis.Count);
            });

            // The likes the caller changed on the phone: Gostei true likes user Id, false unlikes.
            Route("Usuario/SincronizarUsuario", call =>
            {
                foreach (var usuario in call.Read<List<UsuarioModel>>())
                {
                    var gostado = OutroUsuario(usuario.Id, call.Usuario);
                    var gostei = Store.Gosteis.FirstOrDefault(g => g.UsuarioId == call.Usuario.Id && g.UsuarioGostadoId == gostado.Id);
                    if (usuario.Gostei && gostei == null)
                        Store.Gosteis.Add(new Gostei { UsuarioId = call.Usuario.Id, UsuarioGostadoId = gostado.Id, DataGostei = Store.Agora() });
                    else if (!usuario.Gostei && gostei != null)
                        Store.Gosteis.Remove(gostei);
                }
                return Ok();
            });

            Route("Favorito/Adicionar", call =>
            {
                var usuario = OutroUsuario(call.Read<ParameterIdModel>().Id, call.Usuario);
                var favorito = Store.Favoritos.FirstOrDefault(f => f.UsuarioId == call.Usuario.Id && f.UsuarioFavoritoId == usuario.Id);
                if (favorito != null && !favorito.Apagado)
                    throw new ApiError("UsuarioJaFavorito");
                var agora = Store.Agora();
                if (favorito == null)
                    Store.Favoritos.Add(favorito = new UsuarioFavoritoModel { Id = Store.NovoId(Store.Favoritos, f => f.Id), UsuarioId = call.Usuario.Id, UsuarioFavoritoId = usuario.Id, DataCriacao = agora });
                favorito.Nome = usuario.Nome;
                favorito.Foto = usuario.FotoMobile;
                favorito.Apagado = false;
                favorito.DataAtualizacao = agora;
                return Entity(favorito);
            });

            Route("Favorito/Remover", call =>
            {
                var id = call.Read<ParameterIdModel>().Id;
                var favorito = Store.Favoritos.FirstOrDefault(f => f.Id == id && f.UsuarioId == call.Usuario.Id && !f.Apagado) ?? throw new ApiError("Favorito não encontrado.");
                favorito.Apagado = true;
                favorito.DataAtualizacao = Store.Agora();
                return Ok();
            });

            Route("Favorito/Listar", call =>
            {
                var data = call.Read<ParameterDateModel>().Date;
                return Lista(Store.Favoritos.Where(f => f.UsuarioId == call.Usuario.Id && (data == null || f.DataAtualizacao > data)));
            });

            // Blocking a user blocked before undoes the unblock; blocking twice gives the same block.
            Route("Bloqueio/Bloquear", call =>
            {
                var usuario = OutroUsuario(call.Read<ParameterIdModel>().Id, call.Usuario);
                var bloqueio = Store.Bloqueios.FirstOrDefault(b => b.UsuarioId == call.Usuario.Id && b.UsuarioBloqueadoId == usuario.Id);
                if (bloqueio != null && !bloqueio.Apagado)
                    return Entity(bloqueio);
                var agora = Store.Agora();
                if (bloqueio == null)
                    Store.Bloqueios.Add(bloqueio = new UsuarioBloqueioModel { Id = Store.NovoId(Store.Bloqueios, b => b.Id), UsuarioId = call.Usuario.Id, UsuarioBloqueadoId = usuario.Id, DataCriacao = agora });
                bloqueio.Nome = usuario.Nome;
                bloqueio.Foto = usuario.FotoMobile;
                bloqueio.Apagado = false;
                bloqueio.DataAtualizacao = agora;
                return Entity(bloqueio);
            });

            Route("Bloqueio/Desbloquear", call =>
            {
                var id = call.Read<ParameterIdModel>().Id;
                var bloqueio = Store.Bloqueios.FirstOrDefault(b => b.Id == id && b.UsuarioId == call.Usuario.Id && !b.Apagado) ?? throw new ApiError("Bloqueio não encontrado.");
                bloqueio.Apagado = true;
                bloqueio.DataAtualizacao = Store.Agora();
                return Ok();
            });

            Route("Bloqueio/Listar", call =>
            {
                var data = call.Read<ParameterDateModel>().Date;
                return Lista(Store.Bloqueios.Where(b => b.UsuarioId == call.Usuario.Id && (data == null || b.DataAtualizacao > data)));
            });
        }
    }
}
