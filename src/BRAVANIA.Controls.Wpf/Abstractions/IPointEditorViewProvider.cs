/*
 * Declares a factory that builds a work-point editor view locked to one point category.
 */
using BRAVANIA.Core.Models;
using System.Windows;

namespace BRAVANIA.Controls.Wpf.Abstractions;

public interface IPointEditorViewProvider
{
    FrameworkElement CreateWorkPointEditor(PointCategory fixedCategory, bool structureReadOnly = false);
}
