/*
 * Declares a bound Android service that only logs its start and stop. It also holds a TextWriter
 * that writes to logcat and records when it last wrote, and a binder that gives clients the
 * service instance. Clients bind, get a SenderServiceBinder from OnBind and call GetService to
 * reach the service.
 */
using System;
using Android.App;
using Android.Content;
using Android.Util;
using Weldelia.Mobile.MobileServices;
using Android.OS;
using System.IO;
using System.Text;
using Weldelia.Mobile.Droid.Services;

namespace Weldelia.Mobile.Droid.DroidService
{
    [Service(Enabled = false, Permission = "connectivity", Name = "com.yatapp.Weldelia.senderservice")]
    public class SenderService : Service
    {
        SenderServiceBinder _binder;

        MyLog _log = new MyLog();

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            _log.WriteLine("Serviço iniciado");
            // Sticky asks Android to recreate the service after its process is killed.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            _log.WriteLine("Serviço terminado");
            StopSelf();
        }

        public override IBinder OnBind(Intent intent)
        {
            // Each OnBind call creates a new binder, and every one wraps this same service
            // instance.
            _binder = new SenderServiceBinder(this);
            return _binder;
        }

    }

    //TextWriter que escreve para o log
    public class MyLog : TextWriter
    {
        public override void WriteLine(string value)
        {
            Log.Debug("WELDELIA - Hub", value);
            // LastMessage keeps the UTC time of the latest logged line.
            LastMessage = DateTime.UtcNow;
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public DateTime LastMessage { get; set; }
    }

    public class SenderServiceBinder : Binder
    {
        private readonly SenderService _service;

        public SenderServiceBinder(SenderService service)
        {
            _service = service;
        }

        public SenderService GetService()
        {
            return _service;
        }
    }
}
