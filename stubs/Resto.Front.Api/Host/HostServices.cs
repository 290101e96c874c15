// The stand-in host's notifications, view manager and log. The host's plain stand-in, not a rebuilt host.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace FrontHostStandIn
{
    public sealed class HostNotifications : INotificationService
    {
        public HostOrderChanged OrderChanged { get; } = new HostOrderChanged();
        public HostChequePrinting<BillCheque> BillChequePrinting { get; } = new HostChequePrinting<BillCheque>();
        public HostChequePrinting<CashCheque> CashChequePrinting { get; } = new HostChequePrinting<CashCheque>();

        IObservable<EntityChangedEventArgs<IOrder>> INotificationService.OrderChanged => OrderChanged;
        IChequePrintingNotification<BillCheque> INotificationService.BillChequePrinting => BillChequePrinting;
        IChequePrintingNotification<CashCheque> INotificationService.CashChequePrinting => CashChequePrinting;

        internal void Clear()
        {
            OrderChanged.Clear();
            BillChequePrinting.Clear();
            CashChequePrinting.Clear();
        }
    }

    public sealed class HostOrderChanged : HostRegistrations<IObserver<EntityChangedEventArgs<IOrder>>>, IObservable<EntityChangedEventArgs<IOrder>>
    {
        public void Raise(IOrder order)
        {
            foreach (var observer in ToArray())
            {
                observer.OnNext(new EntityChangedEventArgs<IOrder>(order));
            }
        }
    }

    public sealed class HostChequePrinting<T> : HostRegistrations<Func<Guid, T>>, IChequePrintingNotification<T>
        where T : class
    {
        // Calls each handler with the order id; returns their non-null answers.
        public List<T> Print(Guid orderId) => ToArray().Select(handler => handler(orderId)).Where(c => c != null).ToList();
    }

    // Logs what is shown; input dialogs return the queued results (null when none is left), the keyboard KeyboardText.
    public sealed class HostViewManager : IViewManager
    {
        public List<(string Kind, string Title, string Message)> Shown { get; } = new List<(string, string, string)>();
        public Queue<IInputDialogResult> InputResults { get; } = new Queue<IInputDialogResult>();
        public string KeyboardText { get; set; }

        public void ShowErrorPopup(string message) => Shown.Add(("Error", null, message));

        public void ShowOkPopup(string title, string message) => Shown.Add(("Ok", title, message));

        public void ShowClosePopup(string title, string message) => Shown.Add(("Close", title, message));

        public IInputDialogResult ShowExtendedInputDialog(string title, string subtitle, ExtendedInputDialogSettings settings)
        {
            Shown.Add(("Input", title, subtitle));
            return InputResults.Count > 0 ? InputResults.Dequeue() : null;
        }

        /// <summary>
        /// multiline and maxLength are ignored, and KeyboardText is returned as it is even when
        /// longer than maxLength, while the real keyboard keeps the typed text within maxLength.
        /// </summary>
        public string ShowKeyboard(string title, string initialText, bool multiline, int maxLength)
        {
            Shown.Add(("Keyboard", title, initialText));
            return KeyboardText;
        }

        internal void Clear()
        {
            Shown.Clear();
            InputResults.Clear();
            KeyboardText = null;
        }
    }

    // Records each entry and writes it to the console.
    public sealed class HostLog : ILog
    {
        private readonly List<(string Level, string Message, Exception Exception)> _entries = new List<(string, string, Exception)>();

        public List<(string Level, string Message, Exception Exception)> Entries
        {
            get
            {
                lock (_entries)
                {
                    return _entries.ToList();
                }
            }
        }

        public void Info(string message) => Write("INFO", message, null);

        public void Warn(string message) => Write("WARN", message, null);

        public void Error(string message) => Write("ERROR", message, null);

        public void Error(string message, Exception exception) => Write("ERROR", message, exception);

        internal void Clear()
        {
            lock (_entries)
            {
                _entries.Clear();
            }
        }

        private void Write(string level, string message, Exception exception)
        {
            lock (_entries)
            {
                _entries.Add((level, message, exception));
            }

            Console.WriteLine(exception == null ? $"[{level}] {message}" : $"[{level}] {message} {exception}");
        }
    }
}
