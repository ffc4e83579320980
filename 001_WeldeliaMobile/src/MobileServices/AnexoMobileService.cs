/*
 * Looks up attachment records by id, reading the local SQLite table first and falling back to the
 * API when the row is not cached. The constructor makes sure the table exists before any lookup
 * runs. A record fetched online is written back locally, so later lookups for the same id are
 * served from the cache.
 */
using System;
using Weldelia.Models;
using System.Threading.Tasks;
using Weldelia.Models.Base;
using Weldelia.Mobile.MobileServices.Base;

namespace Weldelia.Mobile.MobileServices
{
    public class AnexoMobileService : BaseMobileService
    {
        public AnexoMobileService(IUnitOfWork sqLite)
            : base(sqLite)
        {
            TableCreate(typeof(AnexoModel), false);
        }

        public AnexoModel ObterAnexo(long? id)
        {
            // A null or 0 id returns a blank photo attachment instead of doing a lookup. A cache
            // miss blocks the caller on the online fetch, which returns null when offline or on an
            // exception.
            return id == null || id == 0 ? new AnexoModel { TipoAnexo = TipoAnexo.FotoImagem }
                : DbConnection.Obter<AnexoModel>(id) ?? Task.Run(() => ObterAnexoOnline(id.Value)).Result;
        }

        public async Task<AnexoModel> ObterAnexoOnline(long id)
        {
            if (!await UnitOfWork.IsOnline()) { return null; }

            try
            {
                var parameter = new ParameterIdModel(id);
                var retorno = await PostApiReturn<ReturnModel<AnexoModel>>("Anexo/ObterAnexo", TipoAutorizacao.JwtUsuario, parameter);
                if (retorno.IsError) { GravaErro(this, "ObterAnexoOnline", new Exception(retorno.Message)); }

                // The record is inserted when not cached, and overwritten only when the server's
                // DataAtualizacao differs, so unchanged rows are not rewritten.
                var anexo = DbConnection.Obter<AnexoModel>(retorno.Entity.Id);
                if (anexo == null) { DbConnection.Inserir(retorno.Entity); }
                else if (anexo.DataAtualizacao != retorno.Entity.DataAtualizacao) { DbConnection.Salvar(retorno.Entity); }

                return retorno.Entity;
            }
            catch (Exception ex) {
                GravaErro(this, "ObterAnexoOnline", ex);
                return null;
            }
        }
    }
}
