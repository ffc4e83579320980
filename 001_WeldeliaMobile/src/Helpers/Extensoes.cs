using System;
using System.Collections.Generic;

namespace Weldelia.Mobile.Helpers
{
    public static class Extensoes
    {
        /// <summary>
        /// ErrorHelper.TratarErro called on the object where the error happened.
        /// </summary>
        public static void TratarErro(this object classe, string metodo, Exception ex)
        {
            ErrorHelper.TratarErro(classe, metodo, ex);
        }

        /// <summary>
        /// The position of the item in the sequence, or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> lista, T item)
        {
            var index = 0;
            foreach (var atual in lista)
            {
                if (EqualityComparer<T>.Default.Equals(atual, item))
                    return index;
                index++;
            }
            return -1;
        }
    }
}
