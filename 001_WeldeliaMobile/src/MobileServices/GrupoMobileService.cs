/*
 * Caches a status row per group in a local table, lists group members from the API, and pushes
 * status changes to registered observers. A status read returns the cached row when one exists and
 * starts a background refresh that saves and broadcasts the result. On a cache miss it fetches
 * from the API when online and stores the result. One static, lock-guarded observer list is shared
 * by every instance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Models;
using Weldelia.Models.Base;
using Weldelia.Models.Grupo;

namespace Weldelia.Mobile.MobileServices
{
    public class GrupoMobileService : BaseMobileService
    {
		/// <summary>
		/// Static, so observers registered through the static methods are notified by any service
		/// instance.
		/// </summary>
		private static readonly IList<IGrupoObserver> Observadores = new List<IGrupoObserver>();
		private static readonly object Lock = new object();

		public GrupoMobileService(IUnitOfWork sqLite)
			: base(sqLite)
		{
			// Ensures the status table exists before any read or save below.
			TableCreate(typeof(GrupoStatusModel), false);
		}

		public async Task<GrupoStatusModel> ObterStatus(long grupoId)
		{
			// Fallback returned when offline or when the API reports an error: an inactive,
			// unblocked group expiring now.
			var retorno = new GrupoStatusModel
			{
				Id = grupoId,
				Ativo = false,
				PermiteMidia = false,
				MonitoraGps = false,
				Bloqueado = false,
				DataExpiracao = DateTime.UtcNow
			};
			try
			{
				var model = DbConnection.Obter<GrupoStatusModel>(grupoId);
				if (model == null)
				{
					if (!await UnitOfWork.IsOnline())
						return retorno;

					var result = await GetApiReturn<ReturnModel<GrupoStatusModel>>("Grupo/ObterStatus", TipoAutorizacao.Usuario, grupoId);
					if (result.IsError)
						return retorno;

					DbConnection.Salvar(result.Entity);
					return result.Entity;
				}

				// Not awaited, so the cached row is returned at once and the refreshed status
				// reaches callers only through observers.
				SincronizarStatus(grupoId);
				return model;
			}
			catch (Exception error)
			{
				GravaErro(this, "ObterStatus", error);
				// Unlike the offline and API-error paths, an exception yields null.
				return null;
			}
		}

		public async Task<List<UsuarioMobileModel>> ListarMembros(ListConfigModel<GrupoStatusModel> config)
		{
			// Checked outside the try, so being offline throws to the caller instead of returning
			// an empty list.
			if (!await UnitOfWork.IsOnline())
				throw new Exception("SemInternet");

			try
			{
				var result = await PostApiReturn<ReturnListModel<UsuarioMobileModel>>("grupo/ListarMembros", TipoAutorizacao.Usuario, config);
				if (result.IsError)
				{
					var error = new Exception(result.Message);
					GravaErro(this, "ListarMembros", error);
					// Caught by the catch below, so callers get an empty list rather than this
					// exception.
					throw error;
				}

				var model = DbConnection.Obter<GrupoStatusModel>(config.ObjectFilter.Id);
				// Only a changed count is saved and broadcast, and a group with no cached row is
				// left untouched.
				if (model != null && model.TotalDeMembros != result.ListConfig.RecordCount)
				{
					model.TotalDeMembros = result.ListConfig.RecordCount;
					DbConnection.Salvar(model);
					NotificarObservadores(model);
				}

				return result.List;
			}
			catch (Exception error)
			{
				GravaErro(this, "ListarMembros", error);
				return new List<UsuarioMobileModel>();
			}
		}

		private async Task<bool> SincronizarStatus(long grupoId)
		{
			try
			{
				if (!await UnitOfWork.IsOnline())
					return false;

				var result = await GetApiReturn<ReturnModel<GrupoStatusModel>>("Grupo/ObterStatus", TipoAutorizacao.Usuario, grupoId);
				if (result.IsError)
					return false;

				DbConnection.Salvar(result.Entity);
				NotificarObservadores(result.Entity);
				return true;
			}
			catch (Exception error)
			{
				GravaErro(this, "SincronizarStatus", error);
				return false;
			}
		}

		public static void RegistrarObservador(IGrupoObserver o)
		{
			lock (Lock)
			{
				if (!Observadores.Contains(o))
					Observadores.Add(o);
			}
		}

		public static void RemoverObservador(IGrupoObserver o)
		{
			lock (Lock)
			{
				if (Observadores.Contains(o))
					Observadores.Remove(o);
			}
		}

		internal void NotificarObservadores(GrupoStatusModel model)
		{
			lock (Lock)
			{
				// Iterates a copy so an observer can be removed from the live list mid-loop, and
				// any observer whose callback throws is dropped.
				foreach (var observer in new List<IGrupoObserver>(Observadores))
				{
					try
					{
						observer.UpdateItem(model);
					}
					catch
					{
						Observadores.Remove(observer);
					}
				}
			}
		}

		internal void NotificarObservadores(IList<GrupoStatusModel> lista)
		{
			lock (Lock)
			{
				foreach (var observer in new List<IGrupoObserver>(Observadores))
				{
					try
					{
						observer.UpdateList(lista);
					}
					catch
					{
						Observadores.Remove(observer);
					}
				}
			}
		}
    }
}
