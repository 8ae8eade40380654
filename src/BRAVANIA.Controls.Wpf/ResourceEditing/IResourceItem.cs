/*
 * Describes an editable resource with display text that can be cloned and overwritten from
 * another.
 */
namespace BRAVANIA.Controls.Wpf.ResourceEditing;

public interface IResourceItem
{
    string DisplayName { get; }

    string StatusText { get; }

    IResourceItem Clone();

    void CopyFrom(IResourceItem source);
}
