using BRAVANIA.Controls.Wpf.Mvvm;

namespace BRAVANIA.Controls.Wpf.Tests;

public class SavePipelineTests
{
    [Fact]
    public async Task Persists_and_reports_success()
    {
        var persisted = false;
        string? status = null;

        var ok = await SavePipeline.RunAsync(() => persisted = true, () => "saved", ex => ex.Message, statusSink: text => status = text);

        Assert.True(ok);
        Assert.True(persisted);
        Assert.Equal("saved", status);
    }
}
