/*
 * Checks that SavePipeline.RunAsync runs validation, then the persist delegate, and reports the
 * outcome to a status sink, a toast service and a logger. It returns true only on success. xUnit
 * builds a new instance of this class for each test, so the status list and the fakes start empty
 * in every test. The log lines are asserted as the level word, a space, then the text.
 */
using BRAVANIA.Controls.Wpf.Mvvm;
using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Controls.Wpf.Tests;

public class SavePipelineTests
{
    private readonly List<string> _status = new();
    private readonly FakeToast _toast = new();
    private readonly FakeLog _log = new();

    [Fact]
    public async Task Persists_and_reports_success_to_status_toast_and_log()
    {
        CancellationToken seen = default;
        using var cts = new CancellationTokenSource();

        // The persist delegate stores the token it is handed, so the later assert proves the
        // caller's token is passed through unchanged. The success text goes to status and toast,
        // while successLog supplies separate wording for the log.
        var ok = await SavePipeline.RunAsync(ct => { seen = ct; return Task.CompletedTask; }, () => "saved", ex => ex.Message,
            statusSink: _status.Add, toast: _toast, logger: _log, successLog: () => "saved recipe", cancellationToken: cts.Token);

        Assert.True(ok);
        Assert.Equal(cts.Token, seen);
        Assert.Equal(["saved"], _status);
        Assert.Equal(("saved", ToastLevel.Success), _toast.Shown.Single());
        Assert.Equal(["INFO saved recipe"], _log.Lines);
    }

    [Fact]
    public async Task A_validation_error_stops_before_persisting()
    {
        var persisted = false;

        // A non-null result from validate aborts before persist runs. That message becomes a
        // Warning toast, and nothing is logged.
        var ok = await SavePipeline.RunAsync(() => persisted = true, () => "saved", ex => ex.Message, validate: () => "name missing",
            statusSink: _status.Add, toast: _toast, logger: _log);

        Assert.False(ok);
        Assert.False(persisted);
        Assert.Equal(["name missing"], _status);
        Assert.Equal(("name missing", ToastLevel.Warning), _toast.Shown.Single());
        Assert.Empty(_log.Lines);
    }

    [Fact]
    public async Task A_failure_is_logged_as_error_or_as_warning()
    {
        // A local function that throws synchronously is enough to drive the failure branch without
        // any real I/O.
        void Fail() => throw new IOException("disk full");

        Assert.False(await SavePipeline.RunAsync(Fail, () => "saved", ex => "failed: " + ex.Message, statusSink: _status.Add, toast: _toast, logger: _log));
        // The second run passes no statusSink or toast, so only the log grows. That is why status
        // and toast still hold exactly one entry each. failureLog replaces the message text for
        // the log only, and failureLogLevel turns ERROR into WARN.
        Assert.False(await SavePipeline.RunAsync(Fail, () => "saved", ex => "failed: " + ex.Message, logger: _log,
            failureLog: ex => "light failure " + ex.Message, failureLogLevel: SaveFailureLogLevel.Warning));

        Assert.Equal(["failed: disk full"], _status);
        Assert.Equal(("failed: disk full", ToastLevel.Error), _toast.Shown.Single());
        Assert.Equal(["ERROR failed: disk full", "WARN light failure disk full"], _log.Lines);
    }
}
