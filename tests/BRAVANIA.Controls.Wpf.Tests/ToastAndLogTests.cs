/*
 * Tests that ToastService forwards each Show call to subscribers of ToastRequested, including its
 * defaults. It also tests that a log entry's display texts and the level formatting helpers give
 * the expected time text, short labels and brush resource keys, with fallbacks for undefined
 * levels.
 */
using BRAVANIA.Controls.Wpf.Logging;
using BRAVANIA.Controls.Wpf.Services;
using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Controls.Wpf.Tests;

public class ToastAndLogTests
{
    [Fact]
    public void Toast_service_hands_each_toast_to_its_host()
    {
        var service = new ToastService();
        var shown = new List<(string, ToastLevel, int)>();
        service.ToastRequested += (message, level, ms) => shown.Add((message, level, ms));

        ((IToastService)service).Show("saved", ToastLevel.Success, 1500);
        // Without a level or duration, Show uses Info and 3000 ms.
        service.Show("hello");

        Assert.Equal([("saved", ToastLevel.Success, 1500), ("hello", ToastLevel.Info, 3000)], shown);
    }

    [Fact]
    public void Log_entry_texts_follow_its_time_and_level_and_unknown_levels_fall_back()
    {
        var entry = new BRAVANIALogEntry { Timestamp = new DateTime(2026, 1, 2, 13, 4, 5, 67), Level = BRAVANIALogLevel.Warning, Message = "low air" };

        // The time text is hours, minutes and seconds with three-digit milliseconds. Warning is
        // shortened to WRN.
        Assert.Equal(("13:04:05.067", "WRN"), (entry.TimestampText, entry.LevelText));
        Assert.Equal("Brush.LogLevel.Fatal", BRAVANIALogLevelFormatting.GetBrushResourceKey(BRAVANIALogLevel.Fatal));
        // Casting 42 gives an undefined level. It falls back to the Info brush key and the "---"
        // label.
        Assert.Equal("Brush.LogLevel.Info", BRAVANIALogLevelFormatting.GetBrushResourceKey((BRAVANIALogLevel)42));
        Assert.Equal("---", BRAVANIALogLevelFormatting.GetShortLabel((BRAVANIALogLevel)42));
    }
}
