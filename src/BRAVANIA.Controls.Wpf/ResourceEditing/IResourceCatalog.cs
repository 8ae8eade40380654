/*
 * Declares an observable catalog of editable resources that can create, remove, save and
 * optionally apply items, and build an editor for a working copy.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace BRAVANIA.Controls.Wpf.ResourceEditing;

public interface IResourceCatalog<T> where T : class, IResourceItem
{
    ObservableCollection<T> Items { get; }

    bool SupportsApply { get; }

    T CreateNew();

    void Remove(T item);

    void Apply(T item);

    void Save();

    FrameworkElement CreateEditorView(T working);
}
