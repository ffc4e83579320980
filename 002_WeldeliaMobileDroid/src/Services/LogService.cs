using Weldelia.Mobile.DependencyServices;
using Android.Util;
using Weldelia.Mobile.Droid.Services;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(LogService))]

namespace Weldelia.Mobile.Droid.Services
{
    /// <summary>
    /// Escreve no Log
    /// </summary>
    public class LogService: ILogService
    {
        /// <summary>
        /// Grava Logs de Debug
        /// </summary>
        /// <param name="tag">TAG</param>
        /// <param name="msg">Mensagem</param>
        public void Debug(string tag, string msg)
        {
            // The write is queued to the UI thread and the method returns before the message is
            // logged.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                Log.Debug(tag, msg);
            });

        }

        /// <summary>
        /// Grava Logs de Error
        /// </summary>
        /// <param name="tag">TAG</param>
        /// <param name="msg">Mensagem</param>
        public void Error(string tag, string msg)
        {
            // Queued like Debug, so log order follows the main-thread queue and not the order of
            // the calls.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                Log.Error(tag, msg);
            });
        }


    }
}
