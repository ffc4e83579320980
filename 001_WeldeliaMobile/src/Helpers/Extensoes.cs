using System;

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
    }
}
