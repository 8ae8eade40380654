using System;
using System.Windows;
using System.Windows.Input;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Events;

namespace BRAVANIA.Controls.Wpf.Mvvm
{
    /// <summary>
    /// ICommand that consults ISecurityService.HasPermission(code) on every CanExecute.
    /// Restricted UI is disabled rather than popping up the login dialog.
    /// </summary>
    public class PermissionCommand : ICommand, IDisposable
    {
        private readonly Action<object?> _execute;
        private readonly Func<object?, bool>? _canExecute;
        private readonly ISecurityService _securityService;
        private readonly string _permissionCode;
        private readonly IDisposable? _loginSubscription;

        /// <summary>
        /// Optional accessor for the current BRAVANIAEventBus. Set by whatever process owns the bus (app
        /// startup, tests). When null, the command still works but does not refresh on login-state change.
        /// </summary>
        public static System.Func<BRAVANIA.Core.Events.ISDMEventBus?>? AmbientEventBusResolver { get; set; }

        public PermissionCommand(ISecurityService securityService, string permissionCode, Action<object?> execute, Func<object?, bool>? canExecute = null)
        {
            _securityService = securityService ?? throw new ArgumentNullException(nameof(securityService));
            _permissionCode = permissionCode ?? throw new ArgumentNullException(nameof(permissionCode));
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;

            var eventBus = AmbientEventBusResolver?.Invoke();
            _loginSubscription = eventBus?.Subscribe<LoginStateChangedEvent>(_ => RaiseCanExecuteChanged());
        }

        public PermissionCommand(ISecurityService securityService, string permissionCode, Action execute, Func<bool>? canExecute = null)
            : this(securityService, permissionCode,
                   _ => execute(),
                   canExecute == null ? null : _ => canExecute())
        {
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter)
        {
            if (!_securityService.HasPermission(_permissionCode))
            {
                return false;
            }

            return _canExecute?.Invoke(parameter) ?? true;
        }

        public void Execute(object? parameter) => _execute(parameter);

        public void RaiseCanExecuteChanged()
        {
            var handlers = CanExecuteChanged;
            if (handlers is null)
            {
                return;
            }

            // ICommand.CanExecuteChanged subscribers are WPF UI (menu items, buttons) and must be raised
            // on the dispatcher thread. RaiseCanExecuteChanged is also reachable from background tasks
            // and async continuations, where a direct raise would cross threads. Marshal only when
            // off-thread; raise inline otherwise so same-thread behaviour stays synchronous.
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher is not null && !dispatcher.CheckAccess())
            {
                _ = dispatcher.BeginInvoke((Action)(() => handlers(this, EventArgs.Empty)));
                return;
            }

            handlers(this, EventArgs.Empty);
        }

        /// <summary>True when the current user holds this command's permission code.</summary>
        public bool HasPermission => _securityService.HasPermission(_permissionCode);

        public void Dispose()
        {
            _loginSubscription?.Dispose();
        }
    }

    /// <summary>
    /// Generic-typed variant of <see cref="PermissionCommand"/> so a view model can hand a typed
    /// parameter as the command payload and recover it directly in <c>Execute</c> /
    /// <c>CanExecute</c> without the cast boilerplate.
    /// </summary>
    public class PermissionCommand<T> : ICommand, IDisposable
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool>? _canExecute;
        private readonly ISecurityService _securityService;
        private readonly string _permissionCode;
        private readonly IDisposable? _loginSubscription;

        public PermissionCommand(ISecurityService securityService, string permissionCode, Action<T> execute, Func<T, bool>? canExecute = null)
        {
            _securityService = securityService ?? throw new ArgumentNullException(nameof(securityService));
            _permissionCode = permissionCode ?? throw new ArgumentNullException(nameof(permissionCode));
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;

            var eventBus = PermissionCommand.AmbientEventBusResolver?.Invoke();
            _loginSubscription = eventBus?.Subscribe<LoginStateChangedEvent>(_ => RaiseCanExecuteChanged());
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter)
        {
            if (!_securityService.HasPermission(_permissionCode))
            {
                return false;
            }

            if (!TryCoerce(parameter, out var typed))
            {
                return false;
            }

            return _canExecute?.Invoke(typed) ?? true;
        }

        public void Execute(object? parameter)
        {
            if (!TryCoerce(parameter, out var typed))
            {
                return;
            }

            _execute(typed);
        }

        public void RaiseCanExecuteChanged()
        {
            var handlers = CanExecuteChanged;
            if (handlers is null)
            {
                return;
            }

            // See PermissionCommand.RaiseCanExecuteChanged — marshal to the dispatcher when off-thread.
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher is not null && !dispatcher.CheckAccess())
            {
                _ = dispatcher.BeginInvoke((Action)(() => handlers(this, EventArgs.Empty)));
                return;
            }

            handlers(this, EventArgs.Empty);
        }

        public bool HasPermission => _securityService.HasPermission(_permissionCode);

        public void Dispose() => _loginSubscription?.Dispose();

        private static bool TryCoerce(object? parameter, out T typed)
        {
            if (parameter is T match)
            {
                typed = match;
                return true;
            }

            if (parameter is null && default(T) is null)
            {
                typed = default!;
                return true;
            }

            typed = default!;
            return false;
        }
    }

    /// <summary>
    /// Async-supporting variant of <see cref="PermissionCommand"/> for operations that need to await
    /// (procedure save/load, etc.) while leaving the UI thread free.
    /// <para>
    /// Execute is fire-and-forget (`async void` semantics by design — ICommand has no async variant);
    /// callers that need to await completion should use the `Func&lt;Task&gt;` direct paths on the
    /// ViewModel rather than binding through this command.
    /// </para>
    /// </summary>
    public class AsyncPermissionCommand : ICommand, IDisposable
    {
        private readonly Func<object?, System.Threading.Tasks.Task> _execute;
        private readonly Func<object?, bool>? _canExecute;
        private readonly ISecurityService _securityService;
        private readonly string _permissionCode;
        private readonly IDisposable? _loginSubscription;

        public AsyncPermissionCommand(ISecurityService securityService, string permissionCode, Func<object?, System.Threading.Tasks.Task> execute, Func<object?, bool>? canExecute = null)
        {
            _securityService = securityService ?? throw new ArgumentNullException(nameof(securityService));
            _permissionCode = permissionCode ?? throw new ArgumentNullException(nameof(permissionCode));
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;

            var eventBus = PermissionCommand.AmbientEventBusResolver?.Invoke();
            _loginSubscription = eventBus?.Subscribe<BRAVANIA.Core.Events.LoginStateChangedEvent>(_ => RaiseCanExecuteChanged());
        }

        /// <summary>Parameterless convenience matching the rest of the codebase's lambda-call style.</summary>
        public AsyncPermissionCommand(ISecurityService securityService, string permissionCode, Func<System.Threading.Tasks.Task> execute, Func<bool>? canExecute = null)
            : this(securityService, permissionCode,
                   _ => execute(),
                   canExecute == null ? null : _ => canExecute())
        {
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter)
        {
            if (!_securityService.HasPermission(_permissionCode))
            {
                return false;
            }

            return _canExecute?.Invoke(parameter) ?? true;
        }

        public async void Execute(object? parameter) => await _execute(parameter);

        public void RaiseCanExecuteChanged()
        {
            var handlers = CanExecuteChanged;
            if (handlers is null)
            {
                return;
            }

            // See PermissionCommand.RaiseCanExecuteChanged — marshal to the dispatcher when off-thread.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher is not null && !dispatcher.CheckAccess())
            {
                _ = dispatcher.BeginInvoke((Action)(() => handlers(this, EventArgs.Empty)));
                return;
            }

            handlers(this, EventArgs.Empty);
        }

        public bool HasPermission => _securityService.HasPermission(_permissionCode);

        public void Dispose() => _loginSubscription?.Dispose();
    }

    /// <summary>
    /// Generic-typed async variant — <c>Execute</c> coerces the bound parameter to <c>T</c> and passes it
    /// to the supplied awaitable together with <see cref="System.Threading.CancellationToken.None"/>.
    /// </summary>
    public class AsyncPermissionCommand<T> : ICommand, IDisposable
    {
        private readonly Func<T, System.Threading.CancellationToken, System.Threading.Tasks.Task> _execute;
        private readonly Func<T, bool>? _canExecute;
        private readonly ISecurityService _securityService;
        private readonly string _permissionCode;
        private readonly IDisposable? _loginSubscription;

        /// <param name="execute">
        /// `(T parameter, CancellationToken ct) =&gt; Task` — invoked with the bound parameter; the
        /// command itself always passes an uncancellable token.
        /// </param>
        public AsyncPermissionCommand(ISecurityService securityService, string permissionCode, Func<T, System.Threading.CancellationToken, System.Threading.Tasks.Task> execute, Func<T, bool>? canExecute = null)
        {
            _securityService = securityService ?? throw new ArgumentNullException(nameof(securityService));
            _permissionCode = permissionCode ?? throw new ArgumentNullException(nameof(permissionCode));
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;

            var eventBus = PermissionCommand.AmbientEventBusResolver?.Invoke();
            _loginSubscription = eventBus?.Subscribe<BRAVANIA.Core.Events.LoginStateChangedEvent>(_ => RaiseCanExecuteChanged());
        }

        public AsyncPermissionCommand(ISecurityService securityService, string permissionCode, Func<T, System.Threading.Tasks.Task> execute, Func<T, bool>? canExecute = null)
            : this(securityService, permissionCode, (p, _) => execute(p), canExecute)
        {
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter)
        {
            if (!_securityService.HasPermission(_permissionCode))
            {
                return false;
            }

            if (!TryCoerce(parameter, out var typed))
            {
                return false;
            }

            return _canExecute?.Invoke(typed) ?? true;
        }

        public async void Execute(object? parameter)
        {
            if (!TryCoerce(parameter, out var typed))
            {
                return;
            }

            await _execute(typed, System.Threading.CancellationToken.None);
        }

        public void RaiseCanExecuteChanged()
        {
            var handlers = CanExecuteChanged;
            if (handlers is null)
            {
                return;
            }

            // See PermissionCommand.RaiseCanExecuteChanged — marshal to the dispatcher when off-thread.
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher is not null && !dispatcher.CheckAccess())
            {
                _ = dispatcher.BeginInvoke((Action)(() => handlers(this, EventArgs.Empty)));
                return;
            }

            handlers(this, EventArgs.Empty);
        }

        public bool HasPermission => _securityService.HasPermission(_permissionCode);

        public void Dispose() => _loginSubscription?.Dispose();

        private static bool TryCoerce(object? parameter, out T typed)
        {
            if (parameter is T match)
            {
                typed = match;
                return true;
            }

            if (parameter is null && default(T) is null)
            {
                typed = default!;
                return true;
            }

            typed = default!;
            return false;
        }
    }

    /// <summary>
    /// Small ICommand helper whose CanExecuteChanged is routed through CommandManager.RequerySuggested.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object?> _execute;
        private readonly Func<object?, bool>? _canExecute;

        public RelayCommand(Action<object?> execute, Func<object?, bool>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public RelayCommand(Action execute, Func<bool>? canExecute = null)
            : this(_ => execute(), canExecute == null ? null : _ => canExecute())
        {
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object? parameter) => _execute(parameter);

        public void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Generic-typed sibling of <see cref="RelayCommand"/>. XAML bindings such as
    /// CommandParameter="{Binding}" (bind to the owner's DataContext)
    /// produce an <c>object?</c> at runtime; the typed command coerces it to <c>T</c> (or default for
    /// mismatched values) before delegating, which avoids hand-written <c>(T)param!</c> casts
    /// in every command handler.
    /// </summary>
    public sealed class RelayCommand<T> : ICommand
    {
        private readonly Action<T?> _execute;
        private readonly Func<T?, bool>? _canExecute;

        public RelayCommand(Action<T?> execute, Func<T?, bool>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter)
        {
            var typed = ConvertParameter(parameter);
            return _canExecute?.Invoke(typed) ?? true;
        }

        public void Execute(object? parameter)
        {
            var typed = ConvertParameter(parameter);
            _execute(typed);
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        private static T? ConvertParameter(object? parameter)
        {
            if (parameter is null)
            {
                return default;
            }

            if (parameter is T typed)
            {
                return typed;
            }

            // Mismatched types are treated as "no parameter" rather than throwing — XAML frequently
            // re-evaluates CanExecute before CommandParameter has settled, and a hard exception there
            // would crash the binding pipeline.
            return default;
        }
    }
}
