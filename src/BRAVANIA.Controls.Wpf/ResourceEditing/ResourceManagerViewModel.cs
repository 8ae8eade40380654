using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using BRAVANIA.Controls.Wpf.Mvvm;

namespace BRAVANIA.Controls.Wpf.ResourceEditing
{
    /// <summary>Generic manager ViewModel: list of resources + New/Delete/Edit(dialog) commands.
    /// One ViewModel per resource type.</summary>
    public class ResourceManagerViewModel<T> : ObservableObject, IResourceManager
        where T : class, IResourceItem
    {
        private readonly IResourceCatalog<T> _catalog;
        private T? _selected;

        public ResourceManagerViewModel(IResourceCatalog<T> catalog)
        {
            _catalog = catalog ?? throw new System.ArgumentNullException(nameof(catalog));
            AddCommand = new RelayCommand(_ => AddAndEdit(null));
            DeleteCommand = new RelayCommand(_ => DeleteSelected(), _ => _selected is not null);
        }

        /// <summary>The catalog's live collection, so list changes made elsewhere are reflected here.</summary>
        public ObservableCollection<T> Items => _catalog.Items;

        /// <summary>Forwarded from the catalog.</summary>
        public bool SupportsApply => _catalog.SupportsApply;

        public T? Selected
        {
            get => _selected;
            set
            {
                if (SetProperty(ref _selected, value))
                {
                    OnPropertyChanged(nameof(HasSelection));
                    CommandManager.InvalidateRequerySuggested();
                    OnSelectedChanged();
                }
            }
        }

        public bool HasSelection => _selected is not null;

        /// <summary>Hook for derived pages that need to refresh extra derived properties when the selected
        /// item switches. The base ViewModel does nothing.</summary>
        protected virtual void OnSelectedChanged()
        {
        }

        public ICommand AddCommand { get; }
        public ICommand DeleteCommand { get; }

        /// <summary>Opens a modal dialog with edits applied to a working copy; on Save overwrites the selected item. On Close discards unapplied edits.</summary>
        public void EditSelected(Window? owner)
        {
            if (_selected is null)
            {
                return;
            }

            OpenEditor(_selected, owner);
        }

        /// <summary>Creates a new item, makes it the selected row, then immediately opens the edit dialog — new & edit fused.</summary>
        public void AddAndEdit(Window? owner)
        {
            var created = _catalog.CreateNew();
            Selected = created;
            OpenEditor(created, owner);
        }

        public void DeleteSelected()
        {
            if (_selected is null)
            {
                return;
            }

            var index = Items.IndexOf(_selected);

            _catalog.Remove(_selected);

            // Move the selection to a neighbour: if there's an item at the old index
            // use it, otherwise clamp to the last item; if empty, clear the selection.
            Selected = Items.Count == 0 ? null : Items[System.Math.Max(0, System.Math.Min(index, Items.Count - 1))];
        }

        private void OpenEditor(T original, Window? owner)
        {
            var working = (T)original.Clone();
            var editorView = _catalog.CreateEditorView(working);

            var dialog = new ResourceEditDialog(original.DisplayName, editorView, supportsApply: _catalog.SupportsApply);
            if (owner is not null)
            {
                dialog.Owner = owner;
            }
            void Persist()
            {
                original.CopyFrom(working);
                _catalog.Apply(original);
            }
            dialog.ApplyRequested += (_, _) => Persist();

            if (dialog.ShowDialog() == true)
            {
                Persist();
                _catalog.Save();
            }
        }
    }
}
