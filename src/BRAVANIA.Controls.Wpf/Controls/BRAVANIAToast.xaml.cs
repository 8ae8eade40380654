/*
 * Displays a stack of short messages that vanish after a timeout, fed by direct Show calls or by a
 * bound service's ToastRequested event. Items live in an observable list set as the container's
 * item source, capped at five, each removed by its own timer.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BRAVANIA.Controls.Wpf.Services;
using ToastLevel = BRAVANIA.Core.Abstractions.ToastLevel;

namespace BRAVANIA.Controls.Wpf.Controls
{
    public partial class BRAVANIAToast : UserControl
    {
        private readonly ObservableCollection<ToastItem> _items = new();
        private ToastService? _service;

        public BRAVANIAToast()
        {
            InitializeComponent();
            ToastContainer.ItemsSource = _items;
        }

        public void Bind(ToastService service)
        {
            // Detaching the previous service first stops a rebind from delivering each toast
            // twice.
            if (_service != null) _service.ToastRequested -= OnToastRequested;
            _service = service;
            _service.ToastRequested += OnToastRequested;
        }

        private void OnToastRequested(string message, ToastLevel level, int durationMs)
            => Show(message, level, durationMs);

        public void Show(string message, ToastLevel level = ToastLevel.Info, int durationMs = 3000)
        {
            // Off-thread calls are re-posted to the UI thread, where the list and timers must be
            // used.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => Show(message, level, durationMs)));
                return;
            }

            var item = new ToastItem(message, level);
            _items.Add(item);

            // Remove oldest if exceeding 5
            while (_items.Count > 5) _items.RemoveAt(0);

            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(durationMs) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                // If the cap already evicted this item, Remove finds nothing and returns false.
                _items.Remove(item);
            };
            timer.Start();
        }
    }
}
