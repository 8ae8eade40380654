using System.Reflection;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Events;

// Static entry points (Loc, the ambient resolvers) are shared: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRAVANIA.Controls.Wpf.Tests;

/// <summary>Records what is logged, one line per call, prefixed by its level.</summary>
internal sealed class FakeLog : ILogService
{
    public List<string> Lines { get; } = new();

    public void Debug(string message) => Lines.Add("DEBUG " + message);

    public void Info(string message) => Lines.Add("INFO " + message);

    public void Warn(string message) => Lines.Add("WARN " + message);

    /// <summary>
    /// The exception is dropped, so tests can match only on the message text.
    /// </summary>
    public void Error(string message, Exception exception) => Lines.Add("ERROR " + message);
}

internal sealed class FakeToast : IToastService
{
    public List<(string Message, ToastLevel Level)> Shown { get; } = new();

    /// <summary>
    /// The duration is not recorded, only the text and the level.
    /// </summary>
    public void Show(string message, ToastLevel level = ToastLevel.Info, int durationMs = 3000) => Shown.Add((message, level));
}

internal sealed class FakeSecurity(params string[] granted) : ISecurityService
{
    /// <summary>
    /// The granted codes must match exactly.
    /// </summary>
    public bool HasPermission(string code) => granted.Contains(code);
}

/// <summary>Keeps each subscription so that a test can see it taken and disposed.</summary>
internal sealed class FakeEventBus : ISDMEventBus
{
    public List<Subscription> Subscriptions { get; } = new();

    public IDisposable Subscribe<TEvent>(Action<TEvent> handler)
    {
        // The handler is never kept or called. Tests only check that a subscription of the right
        // event type was taken and later disposed.
        var subscription = new Subscription(typeof(TEvent));
        Subscriptions.Add(subscription);
        return subscription;
    }

    internal sealed class Subscription(Type eventType) : IDisposable
    {
        public Type EventType { get; } = eventType;

        public bool Disposed { get; private set; }

        public void Dispose() => Disposed = true;
    }
}

/// <summary>An assembly whose location is a folder of the test's choosing.</summary>
internal sealed class AssemblyAt(string directory) : Assembly
{
    /// <summary>
    /// Only Location is overridden. That is the one member the guide source reads to find its
    /// folder.
    /// </summary>
    public override string Location => Path.Combine(directory, "Plugin.dll");
}
