// Stand-in for Acr.UserDialogs: the dialogs, put to the device's user through Plugins.Device (an
// empty answer cancels).
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugins;

namespace Acr.UserDialogs
{
    public class ConsoleUserDialogs : IUserDialogs
    {
        private ProgressDialog _loading;

        /// <summary>
        /// What an alert, sheet or toast gives back: it is printed, so nothing is left to close.
        /// </summary>
        private class Shown : IDisposable
        {
            public void Dispose()
            {
            }
        }

        private static string Heading(string title, string message) => string.IsNullOrEmpty(title) ? message : title + ": " + message;

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Device.Tell("[alert] " + Heading(title, message));
            return new Shown();
        }

        public IDisposable Alert(AlertConfig config)
        {
            var shown = Alert(config.Message, config.Title, config.OkText);
            // OnAction runs as soon as the message is printed. In Acr.UserDialogs it runs when the
            // user dismisses the alert.
            config.OnAction?.Invoke();
            return shown;
        }

        /// <summary>
        /// The task completes at once, unlike Acr.UserDialogs, where it completes when the alert is
        /// dismissed. The cancel token is ignored here and in every other method.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Alert(message, title, okText);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Lists the choices numbered from 1; the answer is a number or a choice's text. Anything
        /// else is the cancel choice.
        /// </summary>
        private static int Choose(string title, string[] choices, string cancel)
        {
            var question = (title ?? "Choose") + string.Concat(choices.Select((choice, i) => $"\n  {i + 1}. {choice}")) + (cancel == null ? "" : $"\n  (empty: {cancel})");
            var answer = Device.Ask(question)?.Trim();
            if (int.TryParse(answer, out int number) && number >= 1 && number <= choices.Length)
                return number - 1;
            return Array.FindIndex(choices, choice => string.Equals(choice, answer, StringComparison.OrdinalIgnoreCase));
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            int chosen = Choose(config.Title, config.Options.Select(option => option.Text).ToArray(), config.Cancel?.Text);
            (chosen < 0 ? config.Cancel : config.Options[chosen])?.Action?.Invoke();
            return new Shown();
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var choices = destructive == null ? buttons : buttons.Append(destructive).ToArray();
            int chosen = Choose(title, choices, cancel);
            return Task.FromResult(chosen < 0 ? cancel : choices[chosen]);
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            okText = okText ?? "OK";
            var answer = Device.Ask($"{Heading(title, message)} [{okText}/{cancelText ?? "Cancel"}]")?.Trim();
            return Task.FromResult(string.Equals(answer, okText, StringComparison.OrdinalIgnoreCase) || new[] { "y", "yes", "ok" }.Contains(answer?.ToLowerInvariant()));
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            return ConfirmAsync(config.Message, config.Title, config.OkText, config.CancelText, cancelToken);
        }

        public Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null)
        {
            var answer = Device.Ask($"{config.Title} (date yyyy-mm-dd; now {config.SelectedDate:yyyy-MM-dd})");
            bool ok = DateTime.TryParse(answer, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                && !(date < config.MinimumDate) && !(date > config.MaximumDate);
            return Task.FromResult(new DatePromptResult(ok, ok ? date : config.SelectedDate ?? DateTime.Now));
        }

        public Task<DatePromptResult> DatePromptAsync(string title = null, DateTime? selectedDate = null, CancellationToken? cancelToken = null)
        {
            return DatePromptAsync(new DatePromptConfig { Title = title, SelectedDate = selectedDate }, cancelToken);
        }

        public Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null)
        {
            var answer = Device.Ask($"{config.Title} (time hh:mm; now {config.SelectedTime:hh\\:mm})");
            bool ok = TimeSpan.TryParse(answer, CultureInfo.InvariantCulture, out TimeSpan time);
            return Task.FromResult(new TimePromptResult(ok, ok ? time : config.SelectedTime ?? DateTime.Now.TimeOfDay));
        }

        public Task<TimePromptResult> TimePromptAsync(string title = null, TimeSpan? selectedTime = null, CancellationToken? cancelToken = null)
        {
            return TimePromptAsync(new TimePromptConfig { Title = title, SelectedTime = selectedTime }, cancelToken);
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null)
        {
            // Placeholder and cancelText are dropped here.
            return PromptAsync(new PromptConfig { Message = message, Title = title, OkText = okText, InputType = inputType }, cancelToken);
        }

        public Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            var answer = Device.Ask(Heading(config.Title, config.Message) + (string.IsNullOrEmpty(config.Text) ? "" : $" (now: {config.Text})"));
            return Task.FromResult(new PromptResult(!string.IsNullOrEmpty(answer), answer ?? ""));
        }

        /// <summary>There is one such loading dialog: showing it again replaces the one that is up.</summary>
        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            _loading?.Hide();
            _loading = new ProgressDialog(title, true);
        }

        public void HideLoading()
        {
            _loading?.Hide();
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            // onCancel and cancelText are ignored, so no cancel choice is offered.
            return new ProgressDialog(title, show);
        }

        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            return new ProgressDialog(title, show);
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            Device.Tell("[toast] " + title);
            return new Shown();
        }

        public IDisposable Toast(ToastConfig config)
        {
            return Toast(config.Message);
        }
    }
}
