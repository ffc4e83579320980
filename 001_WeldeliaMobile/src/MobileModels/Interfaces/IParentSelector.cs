/*
 * Declares selecting one item, or a list of items, of a reference type T.
 */
using System.Collections.Generic;

namespace Weldelia.Mobile.MobileModels.Interfaces
{   
    public interface IParentSelector<T> where T : class
    {
        void SelecionarItem(T item);
        void SelecionarItems(IList<T> item);
    }
}
