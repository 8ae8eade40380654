namespace BRAVANIA.Controls.Wpf.Logging;

/// <summary>
/// <see cref="BRAVANIALogLevel"/> 的静态展示辅助；
/// 颜色由调用方/控件侧按资源键读取，本类不引用任何画刷类型。
/// </summary>
public static class BRAVANIALogLevelFormatting
{
    /// <summary>
    /// 返回 <see cref="BRAVANIALogLevel"/> 对应的笔刷资源键（<c>Brush.LogLevel.*</c>），
    /// 未知值按 <see cref="BRAVANIALogLevel.Info"/> 回退。
    /// </summary>
    public static string GetBrushResourceKey(BRAVANIALogLevel level) => level switch
    {
        BRAVANIALogLevel.Trace   => "Brush.LogLevel.Trace",
        BRAVANIALogLevel.Debug   => "Brush.LogLevel.Debug",
        BRAVANIALogLevel.Info    => "Brush.LogLevel.Info",
        BRAVANIALogLevel.Warning => "Brush.LogLevel.Warning",
        BRAVANIALogLevel.Error   => "Brush.LogLevel.Error",
        BRAVANIALogLevel.Fatal   => "Brush.LogLevel.Fatal",
        _                   => "Brush.LogLevel.Info",  // 未知等级回退 Info 笔刷
    };

    /// <summary>
    /// 三位短名（TRC/DBG/INF/WRN/ERR/FTL）。
    /// </summary>
    public static string GetShortLabel(BRAVANIALogLevel level) => level switch
    {
        BRAVANIALogLevel.Trace   => "TRC",
        BRAVANIALogLevel.Debug   => "DBG",
        BRAVANIALogLevel.Info    => "INF",
        BRAVANIALogLevel.Warning => "WRN",
        BRAVANIALogLevel.Error   => "ERR",
        BRAVANIALogLevel.Fatal   => "FTL",
        _                   => "---",  // 未知等级
    };
}
