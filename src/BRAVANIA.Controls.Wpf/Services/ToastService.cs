using System;
using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Controls.Wpf.Services;

/// <summary>
/// Non-modal toast notification service. ViewModels call <see cref="Show"/> instead of
/// MessageBox.Show for non-critical information (save success, import complete, etc.).
/// A host subscribes to <see cref="ToastRequested"/> and displays the UI.
/// </summary>
public class ToastService : IToastService
{
    public event Action<string, ToastLevel, int>? ToastRequested;

    public void Show(string message, ToastLevel level = ToastLevel.Info, int durationMs = 3000)
    {
        ToastRequested?.Invoke(message, level, durationMs);
    }
}
