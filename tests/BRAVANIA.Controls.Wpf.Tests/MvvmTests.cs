/*
 * Checks the MVVM base classes: deferred and tolerant notifications in ObservableObject, the entry
 * cap and connection status of DebugConsoleViewModelBase, and how RelayCommand<T> treats a
 * parameter of the wrong type.
 */
using BRAVANIA.Controls.Wpf.Mvvm;

namespace BRAVANIA.Controls.Wpf.Tests;

public class MvvmTests
{
    private sealed class Gauge : ObservableObject
    {
        private double _pressure;
        private string _unit = "kPa";

        /// <summary>
        /// Uses a tolerance of 0.05: a new value within it of the old one is neither stored nor
        /// announced.
        /// </summary>
        public double Pressure { get => _pressure; set => SetProperty(ref _pressure, value, 0.05); }

        public string Unit { get => _unit; set => SetProperty(ref _unit, value); }

        public void Batch(Action action) => BatchUpdate(action);
    }

    private sealed class SerialConsole : DebugConsoleViewModelBase<string>
    {
        public void Add(string entry) => AddEntry(entry);

        public Task<bool> Run(Func<Task> operation) => RunConnectionOperationAsync(operation, "connecting");
    }

    [Fact]
    public void Batch_update_raises_one_notification_per_property_after_the_batch()
    {
        var gauge = new Gauge();
        var raised = new List<string?>();
        gauge.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        // Nothing is raised inside the batch. Afterwards each changed property is raised once, and
        // Pressure only once despite two sets. The names are sorted before comparing, so the order
        // is not checked.
        gauge.Batch(() =>
        {
            gauge.Pressure = 1;
            gauge.Pressure = 2;
            gauge.Unit = "bar";
            Assert.Empty(raised);
        });

        Assert.Equal(2, raised.Count);
        Assert.Equal(["Pressure", "Unit"], raised.Order());
    }

    [Fact]
    public void Tolerant_setter_ignores_changes_within_the_tolerance()
    {
        var gauge = new Gauge { Pressure = 1.0 };
        var raised = 0;
        gauge.PropertyChanged += (_, _) => raised++;

        // 1.04 differs from 1.0 by 0.04, which is within 0.05, so the value stays 1.0. 1.2 differs
        // by 0.2, so it is stored with one notification.
        gauge.Pressure = 1.04;
        Assert.Equal((1.0, 0), (gauge.Pressure, raised));

        gauge.Pressure = 1.2;
        Assert.Equal((1.2, 1), (gauge.Pressure, raised));
    }

    [Fact]
    public void Debug_console_caps_its_entries()
    {
        var console = new SerialConsole { MaxEntries = 2 };

        console.Add("a");
        console.Add("b");
        console.Add("c");

        // With MaxEntries 2, the oldest entry is dropped first.
        Assert.Equal(["b", "c"], console.DebugEntries);
    }

    [Fact]
    public async Task Connection_operation_reports_a_failure_and_always_ends_connecting()
    {
        var console = new SerialConsole();
        var busyDuring = false;

        // IsConnecting is true while the operation runs. On success the result is true and
        // StatusText keeps the text given to the call.
        Assert.True(await console.Run(() => { busyDuring = console.IsConnecting; return Task.CompletedTask; }));
        Assert.True(busyDuring);
        Assert.Equal("connecting", console.StatusText);

        // A throwing operation gives false, puts its exception message in StatusText and resets
        // IsConnecting.
        Assert.False(await console.Run(() => throw new TimeoutException("port busy")));
        Assert.False(console.IsConnecting);
        Assert.Equal("port busy", console.StatusText);
    }

    [Fact]
    public void Typed_relay_command_treats_a_wrong_type_as_no_parameter()
    {
        var received = new List<string?>();
        var command = new RelayCommand<string>(received.Add, s => s is not null);

        command.Execute("go");
        // An int is not a string, so it reaches both the action and the predicate as null.
        command.Execute(42);

        Assert.Equal(["go", null], received);
        Assert.True(command.CanExecute("go"));
        Assert.False(command.CanExecute(42));
    }
}
