using System.Windows;
using BRAVANIA.Controls.Wpf.ResourceEditing;

namespace BRAVANIA.Controls.Wpf.ResourceEditing
{
    /// <summary>Modal editor dialog adopted by all resource-manager pages: title + content + Save/Close/Apply.</summary>
    public partial class ResourceEditDialog : ThemedWindow
    {
        public ResourceEditDialog(string title, FrameworkElement editorView, bool supportsApply)
        {
            InitializeComponent();
            Title = title;
            HeaderTitle.Text = title;
            EditorHost.Content = editorView;
            if (!supportsApply)
            {
                ApplyButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>Raised when the user presses Apply. The owning ViewModel wires its handler to apply the
        /// working copy to the real resource without closing the dialog.</summary>
        public event System.EventHandler? ApplyRequested;

        private void OnApply(object sender, RoutedEventArgs e) => ApplyRequested?.Invoke(this, System.EventArgs.Empty);

        private void OnSave(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
