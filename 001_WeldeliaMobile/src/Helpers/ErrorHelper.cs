/*
 * Handles caught exceptions by using the exception message as a key into the string resources. A
 * message that maps to a resource text is shown as an alert titled with the method name, and is
 * not logged. Any other message is written through BaseMobileService.GravaErro. TratarLog reuses
 * that same error store for plain log text by wrapping the text in an exception.
 */
using System;
using Acr.UserDialogs;
using Weldelia.Mobile.Resources;
using System.Threading.Tasks;
using Weldelia.Mobile.MobileServices.Base;

namespace Weldelia.Mobile.Helpers
{

    public class ErrorHelper
    {
        /// <summary>
        /// Being async void, callers cannot await it or observe exceptions thrown after its first
        /// await.
        /// </summary>
        public static async void TratarErro(object classe, string metodo, Exception ex, bool showMessageError = false)
        {

            string mensagemTraduzida = ex.Message;

            // A failed resource lookup is swallowed, so the raw exception message is kept.
            try
            {
                if (!string.IsNullOrEmpty(Resources.String.ResourceManager.GetString(ex.Message)))
                {
                    mensagemTraduzida = Resources.String.ResourceManager.GetString(ex.Message);
                }

            }
            catch { }


            if (mensagemTraduzida != ex.Message)
            {
                await Task.Delay(500);
                await UserDialogs.Instance.AlertAsync(mensagemTraduzida, metodo);
                return;
            }

            using (var baseMobileService = new BaseMobileService(App.UnitOfWork))
            {
                baseMobileService.GravaErro(classe, metodo, ex);
            }

            // Untranslated errors are always logged, and shown only when showMessageError is true.
            if (showMessageError)
            {
                await Task.Delay(500);
                await UserDialogs.Instance.AlertAsync(mensagemTraduzida, metodo);
            }
        }

        public static async void TratarLog(object classe, string metodo, string texto)
        {

            using (var baseMobileService = new BaseMobileService(App.UnitOfWork))
            {
                // The "LOG: " prefix tells these entries apart from real errors in the same store.
                baseMobileService.GravaErro(classe, metodo, new Exception(string.Format("LOG: {0}", texto)));
            }
        }
    }
}
