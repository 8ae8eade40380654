using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace BRAVANIA.Controls.Wpf.Mvvm
{
    /// <summary>
    /// Shared base for serial/network debug-console view models: connection-lifecycle state,
    /// a bounded log buffer, and the "connect + swallow and surface exceptions" plumbing.
    /// Per-protocol view models derive from this so only the port-specific members remain.
    /// </summary>
    public abstract class DebugConsoleViewModelBase<TEntry> : ObservableObject
    {
        private bool _isConnected;
        private bool _isConnecting;
        private string _statusText = string.Empty;

        public ObservableCollection<TEntry> DebugEntries { get; } = new();
        public int MaxEntries { get; set; } = 1000;

        /// <summary>True while the port/connection is up — drives which connection controls are enabled.</summary>
        public bool IsConnected
        {
            get => _isConnected;
            protected set
            {
                if (SetProperty(ref _isConnected, value))
                {
                    OnConnectionStateChanged();
                }
            }
        }

        /// <summary>True while an Open/Close attempt is in flight — disables the buttons to prevent double-clicks.</summary>
        public bool IsConnecting
        {
            get => _isConnecting;
            protected set
            {
                if (SetProperty(ref _isConnecting, value))
                {
                    OnConnectionStateChanged();
                }
            }
        }

        /// <summary>Prompt/status text shown next to the connection controls (busy hints, failure reasons).</summary>
        public string StatusText
        {
            get => _statusText;
            protected set => SetProperty(ref _statusText, value);
        }

        /// <summary>Appends a log entry and trims the buffer down to <see cref="MaxEntries"/>.</summary>
        protected void AddEntry(TEntry entry)
        {
            DebugEntries.Add(entry);
            while (DebugEntries.Count > MaxEntries)
            {
                DebugEntries.RemoveAt(0);
            }
        }

        public void ClearEntries() => DebugEntries.Clear();

        /// <summary>
        /// Runs a connection operation with the IsConnecting/StatusText housekeeping: sets the busy
        /// state (and the busy hint, when non-empty), swallows any exceptions (surfacing them through
        /// <see cref="OnOperationFailed"/>) and resets IsConnecting afterwards. Returns false when the
        /// operation threw.
        /// </summary>
        protected async Task<bool> RunConnectionOperationAsync(Func<Task> operation, string busyStatus)
        {
            if (operation is null)
            {
                throw new ArgumentNullException(nameof(operation));
            }

            IsConnecting = true;
            if (!string.IsNullOrEmpty(busyStatus))
            {
                StatusText = busyStatus;
            }

            try
            {
                await operation();
                return true;
            }
            catch (Exception ex)
            {
                OnOperationFailed(ex);
                return false;
            }
            finally
            {
                IsConnecting = false;
                OnConnectionStateChanged();
            }
        }

        /// <summary>
        /// Called after IsConnected or IsConnecting changes so ViewModels can refresh
        /// CanExecuteChanged on their commands.
        /// </summary>
        protected virtual void OnConnectionStateChanged()
        {
        }

        /// <summary>
        /// Called by <see cref="RunConnectionOperationAsync"/> when a connection operation threw.
        /// The default surfaces the exception message through <see cref="StatusText"/>.
        /// </summary>
        protected virtual void OnOperationFailed(Exception ex)
        {
            StatusText = ex.Message;
        }
    }
}
