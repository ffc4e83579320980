// Stand-in for the phone's screen and storage, shared by the library stand-ins in stubs/ and read
// by stubs/Device: the open dialogs, the toast, the loading indicator, the notifications, and the
// folder that holds the app's files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace StandIn
{
    /// <summary>A dialog waiting on the screen for the user's answer.</summary>
    public class Dialog
    {
        private readonly TaskCompletionSource<string> _answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        public string Title { get; set; }

        public string Message { get; set; }

        /// <summary>True when the answer is typed text (a prompt) rather than one of the options.</summary>
        public bool Input { get; set; }

        public List<string> Options { get; } = new List<string>();

        public Task<string> Answer => _answer.Task;

        public void Close(string answer)
        {
            lock (Phone.Dialogs)
                Phone.Dialogs.Remove(this);
            _answer.TrySetResult(answer);
        }
    }

    public class Notification
    {
        public string Tag { get; set; }

        public int Id { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        /// <summary>What the phone does when the notification is tapped.</summary>
        public Action Open { get; set; }
    }

    public static class Phone
    {
        public static readonly List<Dialog> Dialogs = new List<Dialog>();

        public static readonly List<Notification> Notifications = new List<Notification>();

        /// <summary>What the app asked the phone to do outside itself: browser, e-mail, share, other activities.</summary>
        public static readonly List<string> Log = new List<string>();

        private static string _toast;
        private static DateTime _toastUntil;

        public static string Loading { get; set; }

        public static string Toast => DateTime.UtcNow < _toastUntil ? _toast : null;

        /// <summary>The phone's network: "wifi", "mobile" or "none".</summary>
        public static string Network { get; set; } = "wifi";

        public static string DataDir { get; set; } = Path.Combine(Path.GetTempPath(), "weldelia-phone");

        public static Dialog Show(string title, string message, params string[] options)
        {
            var dialog = new Dialog { Title = title, Message = message };
            dialog.Options.AddRange(options.Where(o => o != null));
            lock (Dialogs)
                Dialogs.Add(dialog);
            return dialog;
        }

        public static void ShowToast(string text, int milliseconds)
        {
            _toast = text;
            _toastUntil = DateTime.UtcNow.AddMilliseconds(milliseconds);
        }

        public static void Notify(Notification notification)
        {
            lock (Notifications)
            {
                Notifications.RemoveAll(n => n.Tag == notification.Tag && n.Id == notification.Id);
                Notifications.Add(notification);
            }
        }

        public static void Cancel(string tag, int id)
        {
            lock (Notifications)
                Notifications.RemoveAll(n => (tag == null || n.Tag == tag) && n.Id == id);
        }

        public static void Record(string line)
        {
            lock (Log)
                Log.Add(line);
        }
    }
}
