/*
 * Chooses whether a failed save is logged as an error or a warning.
 */
namespace BRAVANIA.Controls.Wpf.Mvvm;

public enum SaveFailureLogLevel
{
    Error,
    Warning
}
