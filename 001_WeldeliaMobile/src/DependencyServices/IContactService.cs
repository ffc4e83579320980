/*
 * Declares an awaitable contact import per TipoUsuarioContato, with two plain EventHandler events
 * named for success and failure.
 */
using System;
using System.Threading.Tasks;
using Weldelia.Models;

namespace Weldelia.Mobile.DependencyServices
{
    public interface IContactService
    {
        event EventHandler ContatosImportados;
        event EventHandler FalhaDeImportacao;

        Task<bool> Importar(TipoUsuarioContato tipo);
    }
}
