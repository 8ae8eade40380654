/*
 * Checks guide script storage. GuideScriptSerializer turns a GuideScript into JSON text or a file
 * and back. FileSystemGuideSource loads the JSON scripts from a Resources\Guides folder beside an
 * assembly, and GuideCatalog merges several sources and looks scripts up by view. Each test gets
 * its own temporary folder.
 */
using BRAVANIA.Controls.Wpf.Guides;

namespace BRAVANIA.Controls.Wpf.Tests;

public class GuideScriptTests : IDisposable
{
    /// <summary>
    /// Created per test instance, so each test writes into a fresh folder, which Dispose removes
    /// with all its content.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("guides").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// Holds one Dangerous click step, so the enum values show up in the JSON.
    /// </summary>
    private static GuideScript Script(string id, string viewId) => new()
    {
        Id = id,
        ViewId = viewId,
        Steps = { new GuideStep { Id = "step-01", TargetKey = "Button.Apply", ActionType = GuideActionType.ClickTarget, RiskLevel = GuideRiskLevel.Dangerous } }
    };

    [Fact]
    public void Json_uses_camel_case_names_and_enum_names_and_reads_back()
    {
        var json = GuideScriptSerializer.ToJson(Script("Main.Tour", "Main"));

        // Property names and enum values are written in camel case, with a space after each colon.
        Assert.Contains("\"viewId\": \"Main\"", json);
        Assert.Contains("\"actionType\": \"clickTarget\"", json);
        Assert.Contains("\"riskLevel\": \"dangerous\"", json);
        var back = GuideScriptSerializer.FromJson(json)!;
        Assert.Equal("Main.Tour", back.Id);
        Assert.Equal(GuideActionType.ClickTarget, back.Steps.Single().ActionType);
        Assert.Equal(GuideRiskLevel.Dangerous, back.Steps.Single().RiskLevel);
    }

    [Fact]
    public async Task Saved_file_loads_back()
    {
        var path = Path.Combine(_dir, "tour.json");

        await GuideScriptSerializer.SaveAsync(Script("Main.Tour", "Main"), path);
        var loaded = await GuideScriptSerializer.LoadAsync(path);

        Assert.Equal("Button.Apply", loaded!.Steps.Single().TargetKey);
    }

    [Fact]
    public void File_source_reads_the_guides_folder_beside_the_assembly_and_skips_a_broken_file()
    {
        // The source looks below the assembly's Location, which AssemblyAt points into the
        // temporary folder.
        var guides = Path.Combine(_dir, @"Resources\Guides");
        Directory.CreateDirectory(guides);
        File.WriteAllText(Path.Combine(guides, "a.json"), GuideScriptSerializer.ToJson(Script("A", "Main")));
        // The broken file is skipped with a warning that names it, and the .txt file is not read,
        // so only script "A" is returned.
        File.WriteAllText(Path.Combine(guides, "broken.json"), "{ not json");
        File.WriteAllText(Path.Combine(guides, "notes.txt"), "ignored");
        var log = new FakeLog();

        var guidesRead = new FileSystemGuideSource(new AssemblyAt(_dir), log).GetGuides();

        Assert.Equal("A", Assert.Single(guidesRead).Id);
        Assert.Contains(log.Lines, line => line.StartsWith("WARN") && line.Contains("broken.json"));
    }

    [Fact]
    public void File_source_without_a_guides_folder_has_no_guides()
    {
        // The log argument is optional, and a missing folder yields an empty list rather than an
        // error.
        Assert.Empty(new FileSystemGuideSource(new AssemblyAt(_dir)).GetGuides());
    }

    [Fact]
    public void Catalog_groups_by_view_without_regard_to_case_and_skips_a_failing_source()
    {
        var log = new FakeLog();
        var catalog = new GuideCatalog(
            [new ListSource(Script("A", "Main"), Script("B", "main"), Script("C", "")), new FailingSource(), new ListSource(Script("D", "Other"))],
            log);

        // View ids match regardless of case, and results keep source order. A blank query matches
        // nothing, yet All still holds script "C", whose view is empty.
        Assert.Equal(["A", "B"], catalog.GetForView("MAIN").Select(s => s.Id));
        Assert.Equal(["A", "B", "C", "D"], catalog.All.Select(s => s.Id));
        Assert.Empty(catalog.GetForView(" "));
        Assert.Empty(catalog.GetForView("Missing"));
        // A source that throws is skipped with a warning naming its type, and the other sources
        // still load.
        Assert.Contains(log.Lines, line => line.StartsWith("WARN") && line.Contains(nameof(FailingSource)));
    }

    private sealed class ListSource(params GuideScript[] scripts) : IGuideSource
    {
        public IReadOnlyList<GuideScript> GetGuides() => scripts;
    }

    private sealed class FailingSource : IGuideSource
    {
        public IReadOnlyList<GuideScript> GetGuides() => throw new IOException("disk gone");
    }
}
