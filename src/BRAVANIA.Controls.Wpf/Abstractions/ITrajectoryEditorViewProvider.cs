/*
 * Declares a factory that builds a work-trajectory editor view as a FrameworkElement.
 */
using System.Windows;

namespace BRAVANIA.Controls.Wpf.Abstractions;

public interface ITrajectoryEditorViewProvider
{
    FrameworkElement CreateWorkTrajectoryEditor();
}
