/*
 * Checks the permission commands. Each command asks ISecurityService about its code and combines
 * the answer with an optional condition of its own, and typed commands accept only their parameter
 * type. Every command subscribes to LoginStateChangedEvent on an ambient bus and ends that
 * subscription on Dispose. SecuredObservableObject builds commands from a given or ambient
 * security service. Operator grants only "Recipe.Edit", so "Machine.Home" is refused throughout.
 */
using BRAVANIA.Controls.Wpf.Mvvm;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Events;

namespace BRAVANIA.Controls.Wpf.Tests;

public class PermissionCommandTests
{
    private static readonly ISecurityService Operator = new FakeSecurity("Recipe.Edit");

    /// <summary>
    /// The null-forgiving pass lets tests build a page without a security service, in order to
    /// reach the ambient resolver or the refusal.
    /// </summary>
    private sealed class RecipePage(ISecurityService? security) : SecuredObservableObject(security!)
    {
        public PermissionCommand Create(string code, Action execute) => CreatePermissionCommand(code, execute);

        public AsyncPermissionCommand CreateAsync(string code, Func<Task> execute) => CreateAsyncPermissionCommand(code, execute);

        public bool AskJustification() => RequestJustification("Recipe.Edit", "Save", out _);
    }

    [Fact]
    public void Permission_gates_the_command_together_with_its_own_condition()
    {
        var allowed = true;
        var executed = 0;
        // CanExecute needs both the permission and the condition, so turning the condition off
        // alone makes it false.
        var command = new PermissionCommand(Operator, "Recipe.Edit", () => executed++, () => allowed);

        Assert.True(command.CanExecute(null));
        allowed = false;
        Assert.False(command.CanExecute(null));
        // Without the permission, the command is refused even when no condition is given.
        Assert.False(new PermissionCommand(Operator, "Machine.Home", () => { }).CanExecute(null));

        command.Execute(null);
        Assert.Equal(1, executed);
    }

    [Fact]
    public void Typed_commands_refuse_a_parameter_of_another_type()
    {
        var received = new List<int>();
        var command = new PermissionCommand<int>(Operator, "Recipe.Edit", received.Add);
        var asyncCommand = new AsyncPermissionCommand<int>(Operator, "Recipe.Edit", (n, _) => { received.Add(n * 10); return Task.CompletedTask; });

        // A string or null is not an int, so CanExecute is false and Execute does nothing. Only 3,
        // and 4 times ten, reach the list.
        Assert.False(command.CanExecute("3"));
        Assert.False(command.CanExecute(null));
        Assert.False(asyncCommand.CanExecute("3"));
        command.Execute("3");
        asyncCommand.Execute("3");
        command.Execute(3);
        // The async delegate returns a completed task, so its effect is already in the list when
        // the assertion runs.
        asyncCommand.Execute(4);

        Assert.Equal([3, 40], received);
        Assert.False(new PermissionCommand<int>(Operator, "Machine.Home", received.Add).CanExecute(3));
    }

    [Fact]
    public void Async_command_executes_when_permitted()
    {
        var executed = false;
        var command = new AsyncPermissionCommand(Operator, "Recipe.Edit", () => { executed = true; return Task.CompletedTask; });

        Assert.True(command.CanExecute(null));
        // Likewise, the delegate sets the flag before returning its task.
        command.Execute(null);

        Assert.True(executed);
        Assert.False(new AsyncPermissionCommand(Operator, "Machine.Home", () => Task.CompletedTask).CanExecute(null));
    }

    [Fact]
    public void Each_command_takes_a_login_subscription_from_the_ambient_bus_and_ends_it_on_dispose()
    {
        var bus = new FakeEventBus();
        // The resolver is static and shared by all four command kinds, so it is reset in finally.
        PermissionCommand.AmbientEventBusResolver = () => bus;
        try
        {
            IDisposable[] commands =
            [
                new PermissionCommand(Operator, "Recipe.Edit", () => { }),
                new PermissionCommand<int>(Operator, "Recipe.Edit", _ => { }),
                new AsyncPermissionCommand(Operator, "Recipe.Edit", () => Task.CompletedTask),
                new AsyncPermissionCommand<int>(Operator, "Recipe.Edit", _ => Task.CompletedTask)
            ];

            // There is one subscription per command, and all of them are for
            // LoginStateChangedEvent.
            Assert.All(bus.Subscriptions, s => Assert.Equal(typeof(LoginStateChangedEvent), s.EventType));
            Assert.Equal(4, bus.Subscriptions.Count);
            foreach (var command in commands)
            {
                command.Dispose();
            }

            // Disposing a command disposes its subscription.
            Assert.All(bus.Subscriptions, s => Assert.True(s.Disposed));
        }
        finally
        {
            PermissionCommand.AmbientEventBusResolver = null;
        }
    }

    [Fact]
    public void Secured_object_creates_commands_with_the_ambient_security_service()
    {
        SecuredObservableObject.AmbientSecurityServiceResolver = () => Operator;
        try
        {
            // No service is passed in, so the page uses the service from
            // AmbientSecurityServiceResolver, and Operator then decides CanExecute.
            var page = new RecipePage(null);

            Assert.True(page.Create("Recipe.Edit", () => { }).CanExecute(null));
            Assert.False(page.CreateAsync("Machine.Home", () => Task.CompletedTask).CanExecute(null));
            // An empty permission code is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => page.Create("", () => { }));
        }
        finally
        {
            SecuredObservableObject.AmbientSecurityServiceResolver = null;
        }
    }

    [Fact]
    public void Secured_object_without_a_security_service_refuses_to_create_commands()
    {
        var page = new RecipePage(null);

        // With neither a service nor an ambient resolver, creating either kind of command throws
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => page.Create("Recipe.Edit", () => { }));
        Assert.Throws<InvalidOperationException>(() => page.CreateAsync("Recipe.Edit", () => Task.CompletedTask));
    }

    [Fact]
    public void Justification_is_refused_without_the_security_plug_in()
    {
        // A security service that grants "Recipe.Edit" is not enough: RequestJustification still
        // returns false.
        Assert.False(new RecipePage(Operator).AskJustification());
    }
}
