using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Controls.Wpf.Mvvm;

/// <summary>
/// 参数/参数组统一保存管线。收敛
/// “校验 → 执行持久化 → 状态栏/ Toast / 日志”流程。
/// <para>
/// 各调用方的保存体与状态文案/Toast 字符串各不相同，故保留为调用方注入的委托，本管线只统一
/// 异常捕获与日志。持久化抛出的异常由本管线捕获并按失败路径输出。
/// </para>
/// </summary>
public static class SavePipeline
{
    /// <summary>
    /// 异步保存管线。
    /// </summary>
    /// <param name="persist">持久化委托；允许自身为异步。</param>
    /// <param name="successText">保存成功后展示给用户的文案。</param>
    /// <param name="failText">保存失败后展示给用户的文案；接收异常便于拼接。</param>
    /// <param name="validate">可选前置校验；非空返回值表示校验失败的提示文案，
    /// 该文案统一输出到状态栏/Toast。</param>
    /// <param name="statusSink">状态栏消息汇。</param>
    /// <param name="toast">Toast 通知；为 null 时跳过 Toast 输出。</param>
    /// <param name="logger">日志记录器；为 null 时仅输出到 statusSink/toast。</param>
    /// <param name="successLog">可选的成功日志文案；
    /// 传 null 时使用 successText 输出。</param>
    /// <param name="failureLog">可选的失败日志文案构造；传 null 时使用 failText 输出。</param>
    /// <param name="failureLogLevel">失败级别。默认 Error，轻量失败用 Warning。</param>
    /// <param name="cancellationToken">可选取消令牌，透传给 <paramref name="persist"/>。</param>
    /// <returns><c>true</c> 表示已成功保存并完成提示输出；<c>false</c> 表示校验未通过或保存失败。</returns>
    public static async Task<bool> RunAsync(
        Func<CancellationToken, Task> persist,
        Func<string> successText,
        Func<Exception, string> failText,
        Func<string?>? validate = null,
        Action<string>? statusSink = null,
        IToastService? toast = null,
        ILogService? logger = null,
        Func<string>? successLog = null,
        Func<Exception, string>? failureLog = null,
        SaveFailureLogLevel failureLogLevel = SaveFailureLogLevel.Error,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(persist);
        ArgumentNullException.ThrowIfNull(successText);
        ArgumentNullException.ThrowIfNull(failText);

        var validationError = validate?.Invoke();
        if (!string.IsNullOrWhiteSpace(validationError))
        {
            statusSink?.Invoke(validationError);
            toast?.Show(validationError, ToastLevel.Warning, 3000);
            return false;
        }

        try
        {
            await persist(cancellationToken).ConfigureAwait(true);
            var success = successText();
            statusSink?.Invoke(success);
            toast?.Show(success, ToastLevel.Success, 3000);
            logger?.Info(successLog?.Invoke() ?? success);
            return true;
        }
        catch (Exception ex)
        {
            var failure = failText(ex);
            statusSink?.Invoke(failure);
            toast?.Show(failure, ToastLevel.Error, 3000);
            if (logger is not null)
            {
                var logMessage = failureLog?.Invoke(ex) ?? failure;
                if (failureLogLevel == SaveFailureLogLevel.Warning)
                {
                    logger.Warn(logMessage);
                }
                else
                {
                    logger.Error(logMessage, ex);
                }
            }
            return false;
        }
    }

    /// <summary>
    /// 同步保存管线。适用于纯内存写入或本就是同步的持久化方法。
    /// </summary>
    /// <remarks>
    /// <c>Func&lt;CancellationToken, Task&gt;</c> 与 <c>Action</c> 之间无隐式转换关系，
    /// 异步/同步的语义由重载集本身表达。
    /// </remarks>
    /// <inheritdoc cref="RunAsync(Func{CancellationToken, Task}, Func{string}, Func{Exception, string}, Func{string?}?, Action{string}?, IToastService?, ILogService?, Func{string}?, Func{Exception, string}?, SaveFailureLogLevel, CancellationToken)"/>
    public static Task<bool> RunAsync(
        Action persist,
        Func<string> successText,
        Func<Exception, string> failText,
        Func<string?>? validate = null,
        Action<string>? statusSink = null,
        IToastService? toast = null,
        ILogService? logger = null,
        Func<string>? successLog = null,
        Func<Exception, string>? failureLog = null,
        SaveFailureLogLevel failureLogLevel = SaveFailureLogLevel.Error,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(persist);
        return RunAsync(
            _ => { persist(); return Task.CompletedTask; },
            successText,
            failText,
            validate,
            statusSink,
            toast,
            logger,
            successLog,
            failureLog,
            failureLogLevel,
            cancellationToken);
    }
}
