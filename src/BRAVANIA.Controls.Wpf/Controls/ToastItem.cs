/*
 * Holds one toast's message and level, set only in the constructor, so an item never changes once
 * shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BRAVANIA.Controls.Wpf.Services;
using ToastLevel = BRAVANIA.Core.Abstractions.ToastLevel;

namespace BRAVANIA.Controls.Wpf.Controls
{
    public class ToastItem
    {
        public string Message { get; }
        public ToastLevel Level { get; }
        public ToastItem(string message, ToastLevel level) { Message = message; Level = level; }
    }
}
