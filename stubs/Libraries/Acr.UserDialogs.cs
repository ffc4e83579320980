// Stand-in for Acr.UserDialogs (not served by any registry here): alerts, confirms, action
// sheets, prompts, toasts and the loading indicator shown on the phone's screen (StandIn.Phone);
// each call's task completes when the user answers on that screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Splat;
using StandIn;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        None,
        Clear,
        Black,
        Gradient
    }

    public enum InputType
    {
        Default,
        Number
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null, IBitmap icon = null)
        {
            Text = text;
            Action = action;
            ItemIcon = icon;
        }

        public string Text { get; set; }

        public Action Action { get; set; }

        public IBitmap ItemIcon { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }

        public IList<ActionSheetOption> Options { get; } = new List<ActionSheetOption>();

        public ActionSheetOption Cancel { get; set; }

        public ActionSheetOption Destructive { get; set; }

        public ActionSheetConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ActionSheetConfig Add(string text, Action action = null, IBitmap icon = null)
        {
            Options.Add(new ActionSheetOption(text, action, icon));
            return this;
        }

        public ActionSheetConfig SetCancel(string text = null, Action action = null, IBitmap icon = null)
        {
            Cancel = new ActionSheetOption(text ?? "Cancel", action, icon);
            return this;
        }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";

        public Action<bool> OnConfirm { get; set; }
    }

    public class PromptConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string Placeholder { get; set; }

        public bool IsCancellable { get; set; }

        public InputType InputType { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";
    }

    public class PromptResult
    {
        public bool Ok { get; set; }

        public string Text { get; set; }
    }

    public class ProgressDialogConfig
    {
        public string Title { get; set; }

        public bool IsDeterministic { get; set; }

        public bool AutoShow { get; set; } = true;
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }

        int PercentComplete { get; set; }

        void SetCancel(Action onCancel, string cancelText = "Cancel");

        void Show();

        void Hide();
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);

        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

        IDisposable ActionSheet(ActionSheetConfig config);

        IDisposable Confirm(ConfirmConfig config);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);

        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);

        void ShowLoading(string title = null, MaskType? maskType = null);

        void HideLoading();

        IProgressDialog Progress(ProgressDialogConfig config);

        void ShowError(string message, int timeoutMillis = 2000);

        void ShowSuccess(string message, int timeoutMillis = 2000);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new PhoneUserDialogs();

        /// <summary>Binds the dialogs to the app's activity; the phone's screen needs nothing from it.</summary>
        public static void Init(object activity)
        {
        }
    }

    /// <summary>Shows each dialog on the phone's screen.</summary>
    public class PhoneUserDialogs : IUserDialogs
    {
        private sealed class Closer : IDisposable
        {
            private readonly Dialog _dialog;

            public Closer(Dialog dialog)
            {
                _dialog = dialog;
            }

            public void Dispose()
            {
                _dialog.Close(null);
            }
        }

        private sealed class ProgressDialog : IProgressDialog
        {
            public string Title { get; set; }

            public int PercentComplete { get; set; }

            /// <summary>
            /// The cancel callback and its text are dropped, so no cancel button appears, unlike
            /// Acr.UserDialogs, whose progress dialog shows one that runs onCancel.
            /// </summary>
            public void SetCancel(Action onCancel, string cancelText = "Cancel")
            {
            }

            /// <summary>
            /// Only the title reaches the phone's loading line, and PercentComplete is never shown,
            /// while the library's progress dialog displays it.
            /// </summary>
            public void Show()
            {
                Phone.Loading = Title;
            }

            public void Hide()
            {
                Phone.Loading = null;
            }

            public void Dispose()
            {
                Hide();
            }
        }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            return new Closer(Phone.Show(title, message, okText ?? "Ok"));
        }

        /// <summary>
        /// The cancel token is ignored, so cancelling it leaves the alert open, unlike the library,
        /// which dismisses the dialog when the token is cancelled.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            return Phone.Show(title, message, okText ?? "Ok").Answer;
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            var options = config.Options.ToList();
            if (config.Destructive != null)
                options.Add(config.Destructive);
            if (config.Cancel != null)
                options.Add(config.Cancel);
            var dialog = Phone.Show(config.Title, null, options.Select(o => o.Text).ToArray());
            dialog.Answer.ContinueWith(t => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => options.FirstOrDefault(o => o.Text == t.Result)?.Action?.Invoke()));
            return new Closer(dialog);
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            var dialog = Phone.Show(config.Title, config.Message, config.OkText, config.CancelText);
            dialog.Answer.ContinueWith(t => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => config.OnConfirm?.Invoke(t.Result == config.OkText)));
            return new Closer(dialog);
        }

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            okText = okText ?? "Ok";
            return await Phone.Show(title, message, okText, cancelText ?? "Cancel").Answer == okText;
        }

        public async Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            // InputType is ignored, and the placeholder becomes the message text when there is no
            // message. The library instead puts the placeholder in the input box as a hint and
            // uses InputType to choose the keyboard.
            var dialog = Phone.Show(config.Title, config.Message ?? config.Placeholder, config.OkText, config.IsCancellable ? config.CancelText : null);
            dialog.Input = true;
            var answer = await dialog.Answer;
            var ok = answer != null && answer != config.CancelText;
            return new PromptResult { Ok = ok, Text = ok ? answer : null };
        }

        /// <summary>
        /// maskType is ignored here, while the library uses it to choose the backdrop behind the
        /// indicator.
        /// </summary>
        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            Phone.Loading = title ?? string.Empty;
        }

        public void HideLoading()
        {
            Phone.Loading = null;
        }

        public IProgressDialog Progress(ProgressDialogConfig config)
        {
            var progress = new ProgressDialog { Title = config.Title };
            if (config.AutoShow)
                progress.Show();
            return progress;
        }

        public void ShowError(string message, int timeoutMillis = 2000)
        {
            Phone.ShowToast(message, timeoutMillis);
        }

        public void ShowSuccess(string message, int timeoutMillis = 2000)
        {
            Phone.ShowToast(message, timeoutMillis);
        }
    }
}
