namespace BRAVANIA.Controls.Wpf.Logging;

/// <summary>
/// <see cref="ISDMLogEntry"/> 的默认实现：承载单条日志的时间戳、级别与消息。
/// <para>
/// <see cref="TimestampText"/> 与 <see cref="LevelText"/> 均为**派生只读**属性，分别固定格式化为 <c>HH:mm:ss.fff</c>
/// 与 <see cref="BRAVANIALogLevelFormatting.GetShortLabel"/> 的结果；派生属性<b>不重复存储</b>，
/// 保证同一条目的文本永远与 <see cref="Timestamp"/>/<see cref="Level"/> 同源。
/// </para>
/// </summary>
public sealed class BRAVANIALogEntry : ISDMLogEntry
{
    /// <summary>时间戳；默认取构造时刻本地时间 <see cref="DateTime.Now"/>。</summary>
    public DateTime Timestamp { get; set; } = DateTime.Now;

    /// <summary>日志级别；未赋值时为枚举默认值。</summary>
    public BRAVANIALogLevel Level { get; set; }

    /// <summary>日志消息正文；默认空串。</summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>时间戳显示文本，固定格式 <c>HH:mm:ss.fff</c>（不含日期）。</summary>
    public string TimestampText => Timestamp.ToString("HH:mm:ss.fff");

    /// <summary>
    /// 级别三位短名，经 <see cref="BRAVANIALogLevelFormatting.GetShortLabel"/> 派生（TRC/DBG/INF/WRN/ERR/FTL）。
    /// </summary>
    public string LevelText => BRAVANIALogLevelFormatting.GetShortLabel(Level);
}
