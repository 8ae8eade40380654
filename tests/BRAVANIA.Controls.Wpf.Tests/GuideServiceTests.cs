/*
 * Checks that GuideService, given a script without steps, goes through LoadingGuide straight to
 * Completed and logs the completion.
 */
using BRAVANIA.Controls.Wpf.Guides;

namespace BRAVANIA.Controls.Wpf.Tests;

// A script with steps resolves its target through WPF (GuideService.ResolveCurrentStep): not reachable here.
public class GuideServiceTests
{
    [Fact]
    public async Task An_empty_script_completes_at_once_and_cancel_leaves_it_completed()
    {
        var log = new FakeLog();
        var service = new GuideService(log);
        var states = new List<GuideRunState>();
        service.SessionChanged += (_, e) => states.Add(e.Snapshot.State);

        await service.StartAsync(new GuideScript { Id = "Empty" });
        service.Cancel();

        // Cancel after completion raises no further change and keeps the completed message.
        Assert.Equal([GuideRunState.LoadingGuide, GuideRunState.Completed], states);
        Assert.False(service.Current.IsActive);
        Assert.Equal("引导已完成", service.Current.Message);
        Assert.Contains("INFO Guide completed: Empty", log.Lines);
    }
}
