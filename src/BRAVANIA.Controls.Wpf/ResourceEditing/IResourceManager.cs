/*
 * Declares editing, adding and deleting a selected resource, with an owner window for editing.
 */
using System.Windows;

namespace BRAVANIA.Controls.Wpf.ResourceEditing;

public interface IResourceManager
{
    bool HasSelection { get; }

    void EditSelected(Window owner);

    void AddAndEdit(Window owner);

    void DeleteSelected();
}
