/*
 * Static entry point for info, warning, error and confirm message boxes. Each method first
 * localizes its title when the caller kept the default. It then routes to the registered
 * IMessageDialogService if Initialize has been called, and otherwise to WPF's MessageBox. The
 * service reference is one process-wide static field, so registering a service affects every
 * caller.
 */
using System;
using System.Windows;
using BRAVANIA.Controls.Wpf.Localization;
using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Controls.Wpf.Dialogs;

/// <summary>
/// WPF 消息框帮助类。
/// 它提供统一的提示、警告、错误和确认对话框调用方式，避免 ViewModel 直接依赖 MessageBox。
/// </summary>
public static class WpfDialog
{
    /// <summary>
    /// Null until Initialize runs; every Show method reads it on each call.
    /// </summary>
    private static IMessageDialogService? _service;

    /// <summary>
    /// 注册消息框服务。宿主通常在应用根 DI 中初始化。
    /// 未注册时仍回退到原生 MessageBox，避免简单工程无服务也不能显示提示。
    /// </summary>
    public static void Initialize(IMessageDialogService service)
    {
        // A later call replaces the earlier service for all callers.
        _service = service;
    }

    /// <summary>
    /// 显示信息对话框。
    /// </summary>
    public static void ShowInfo(string message, string title = "信息")
    {
        // A title equal to the built-in default, whether omitted or passed explicitly, is replaced
        // by the localized text for the key.
        title = ResolveTitle(title, "Controls.DialogInfoTitle", "信息");
        if (_service is not null)
        {
            _service.ShowInfo(message, title);
            return;
        }

        MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// 显示警告对话框。
    /// </summary>
    public static void ShowWarning(string message, string title = "警告")
    {
        title = ResolveTitle(title, "Controls.DialogWarningTitle", "警告");
        if (_service is not null)
        {
            _service.ShowWarning(message, title);
            return;
        }

        MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    /// <summary>
    /// 显示错误对话框。
    /// </summary>
    public static void ShowError(string message, string title = "错误")
    {
        title = ResolveTitle(title, "Controls.DialogErrorTitle", "错误");
        if (_service is not null)
        {
            _service.ShowError(message, title);
            return;
        }

        MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    /// <summary>
    /// 显示确认对话框。返回 true 表示 OK。
    /// </summary>
    public static bool ShowConfirm(string message, string title = "确认")
    {
        title = ResolveTitle(title, "Controls.DialogConfirmTitle", "确认");
        if (_service is not null)
        {
            // On the service path the result is whatever the service returns. Only the MessageBox
            // path maps OK to true, so Cancel or closing the box gives false.
            return _service.ShowConfirm(message, title);
        }

        var result = MessageBox.Show(message, title, MessageBoxButton.OKCancel, MessageBoxImage.Question);
        return result == MessageBoxResult.OK;
    }

    /// <summary>
    /// 显示确认对话框（重载：支持指定父窗口）。返回 true 表示 OK。
    /// </summary>
    public static bool ShowConfirm(Window? owner, string message, string title = "确认")
    {
        title = ResolveTitle(title, "Controls.DialogConfirmTitle", "确认");
        if (_service is not null)
        {
            // The owner window is not passed to the service; it is used only by MessageBox on the
            // fallback path.
            return _service.ShowConfirm(message, title);
        }

        // Without an owner, the box is shown through the ownerless overload.
        var result = owner is not null
            ? MessageBox.Show(owner, message, title, MessageBoxButton.OKCancel, MessageBoxImage.Question)
            : MessageBox.Show(message, title, MessageBoxButton.OKCancel, MessageBoxImage.Question);
        return result == MessageBoxResult.OK;
    }

    private static string ResolveTitle(string? actual, string key, string defaultValue)
    {
        // The comparison is ordinal, so a custom title such as "Info" passes through unchanged. A
        // title of "信息" is handed with its key to Loc.T, which also receives the default text as
        // its second argument.
        return string.Equals(actual, defaultValue, StringComparison.Ordinal)
            ? Loc.T(key, defaultValue)
            : actual!;
    }
}
