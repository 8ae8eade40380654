/*
 * Builds a property-grid style editor for whatever object is assigned to SelectedObject. Assigning
 * SelectedObject or Localize calls Rebuild, which clears the panel and reads the object's
 * browsable string, bool, enum and simple numeric properties through TypeDescriptor. It groups
 * them by Display group name and order, then adds a header and a label, divider and editor row for
 * each field. Editors write straight back to the target: check boxes and combo boxes on every
 * change, text boxes on lost focus after parsing and running SettingsFormValidator. Brushes come
 * from Application.Current resources by key, so those keys must exist there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BRAVANIA.Controls.Wpf.Localization;
using BRAVANIA.Plugin.SDK.Settings;

namespace BRAVANIA.Controls.Wpf.Settings;

public sealed class SettingsForm : UserControl
{
    public static readonly DependencyProperty SelectedObjectProperty =
        DependencyProperty.Register(nameof(SelectedObject), typeof(object), typeof(SettingsForm),
            new PropertyMetadata(null, OnSelectedObjectChanged));

    /// <summary>
    /// Shares the SelectedObject change callback, so toggling localization rebuilds every row with
    /// newly resolved texts; it defaults to true.
    /// </summary>
    public static readonly DependencyProperty LocalizeProperty =
        DependencyProperty.Register(nameof(Localize), typeof(bool), typeof(SettingsForm),
            new PropertyMetadata(true, OnSelectedObjectChanged));

    /// <summary>
    /// Disabling horizontal scrolling makes rows take the available width, so the star editor
    /// column fills what remains after the fixed label column.
    /// </summary>
    private readonly ScrollViewer _scrollViewer = new()
    {
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
    };

    private readonly StackPanel _rootPanel = new();

    /// <summary>
    /// The panel and scroll viewer are wired up once here; Rebuild only replaces the panel's
    /// children.
    /// </summary>
    public SettingsForm()
    {
        _scrollViewer.Content = _rootPanel;
        Content = _scrollViewer;
    }

    public object? SelectedObject
    {
        get => GetValue(SelectedObjectProperty);
        set => SetValue(SelectedObjectProperty, value);
    }

    public bool Localize
    {
        get => (bool)GetValue(LocalizeProperty);
        set => SetValue(LocalizeProperty, value);
    }

    private static void OnSelectedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is SettingsForm form)
        {
            form.Rebuild();
        }
    }

    /// <summary>
    /// Clearing comes first, so a null target leaves an empty form. Groups are ordered by the
    /// smallest Order among their fields, then by ordinal name. For example, "Network" with orders
    /// 5 and 1 comes before "Audio" with only order 2, because 1 &lt; 2. Fields inside a group are
    /// ordered by Order, then by DisplayName.
    /// </summary>
    private void Rebuild()
    {
        _rootPanel.Children.Clear();
        var target = SelectedObject;
        if (target is null)
        {
            return;
        }

        // CollectFields yields lazily, and the GroupBy below enumerates it a single time.
        var fields = CollectFields(target, Localize);
        var grouped = fields
            .GroupBy(static item => item.Category)
            .OrderBy(static group => group.Min(static item => item.Order))
            .ThenBy(static group => group.Key, StringComparer.Ordinal);

        foreach (var group in grouped)
        {
            _rootPanel.Children.Add(CreateGroupHeader(group.Key));
            foreach (var field in group.OrderBy(static item => item.Order).ThenBy(static item => item.DisplayName, StringComparer.Ordinal))
            {
                _rootPanel.Children.Add(CreateFieldRow(target, field));
            }
        }
    }

    /// <summary>
    /// Uses TypeDescriptor, so custom type descriptors and attribute metadata apply. Nullable types
    /// such as int? are skipped because their PropertyType matches none of the accepted types. A
    /// missing Display attribute or unset order gives order 0.
    /// </summary>
    private static IEnumerable<SettingsFieldDescriptor> CollectFields(object target, bool localize)
    {
        var properties = System.ComponentModel.TypeDescriptor.GetProperties(target);
        foreach (System.ComponentModel.PropertyDescriptor property in properties)
        {
            // && binds tighter than ||, so a property is skipped if it is not browsable or its
            // type is not one of the accepted kinds.
            if (!property.IsBrowsable ||
                property.PropertyType != typeof(string) &&
                property.PropertyType != typeof(bool) &&
                !property.PropertyType.IsEnum &&
                !IsSimpleNumeric(property.PropertyType))
            {
                continue;
            }

            var displayAttribute = property.Attributes[typeof(System.ComponentModel.DataAnnotations.DisplayAttribute)]
                as System.ComponentModel.DataAnnotations.DisplayAttribute;
            var displayName = ResolveText(displayAttribute?.GetName(), property.Name, localize);
            // The fallback category text always goes through Loc.T, even when localize is false.
            var category = ResolveText(displayAttribute?.GetGroupName(), Loc.T("Controls.CategoryOther", "其他"), localize);
            var order = displayAttribute?.GetOrder() ?? 0;
            var optionsAttr = property.Attributes[typeof(SettingsOptionsAttribute)] as SettingsOptionsAttribute;
            var options = optionsAttr?.Values ?? Array.Empty<string>();

            yield return new SettingsFieldDescriptor(
                property.Name,
                displayName,
                category,
                property.Description,
                order,
                property.IsReadOnly,
                property.PropertyType,
                options,
                property);
        }
    }

    /// <summary>
    /// A null or whitespace key returns the fallback unchanged. Otherwise the text is returned as a
    /// literal when not localizing, or passed to Loc.T as a key with the fallback.
    /// </summary>
    private static string ResolveText(string? keyOrLiteral, string fallback, bool localize)
    {
        if (string.IsNullOrWhiteSpace(keyOrLiteral))
        {
            return fallback;
        }

        if (!localize)
        {
            return keyOrLiteral;
        }

        return Loc.T(keyOrLiteral, fallback);
    }

    private static Border CreateGroupHeader(string title)
    {
        return new Border
        {
            Background = (Brush)Application.Current.FindResource("Brush.Bg.CardInner"),
            BorderBrush = (Brush)Application.Current.FindResource("Brush.Border.Normal"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(8, 6, 8, 6),
            Margin = new Thickness(0, 8, 0, 0),
            Child = new TextBlock
            {
                Text = title,
                FontWeight = FontWeights.Medium,
                FontSize = 12,
                Foreground = (Brush)Application.Current.FindResource("Brush.Text.Secondary")
            }
        };
    }

    /// <summary>
    /// Each row is 32 pixels high, with a fixed 180-pixel label column, a 1-pixel divider and a
    /// star-sized editor column. Long labels are trimmed with an ellipsis, and the description is
    /// shown as a tooltip.
    /// </summary>
    private UIElement CreateFieldRow(object target, SettingsFieldDescriptor field)
    {
        var grid = new Grid
        {
            Height = 32,
            Margin = new Thickness(0)
        };

        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(180) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var label = new TextBlock
        {
            Text = field.DisplayName,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 8, 0),
            Foreground = (Brush)Application.Current.FindResource("Brush.Text.Secondary"),
            TextTrimming = TextTrimming.CharacterEllipsis,
            ToolTip = field.Description
        };
        Grid.SetColumn(label, 0);

        var divider = new Border
        {
            Width = 1,
            Background = (Brush)Application.Current.FindResource("Brush.Border.Normal")
        };
        Grid.SetColumn(divider, 1);

        var editor = CreateEditor(target, field);
        Grid.SetColumn(editor, 2);

        grid.Children.Add(label);
        grid.Children.Add(divider);
        grid.Children.Add(editor);

        return new Border
        {
            BorderBrush = (Brush)Application.Current.FindResource("Brush.Border.Normal"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = grid
        };
    }

    /// <summary>
    /// The order of checks matters. Enums get a combo box, strings with declared options get a
    /// combo box, bools get a check box. Everything else, plain strings and the numeric types,
    /// falls through to a text box.
    /// </summary>
    private FrameworkElement CreateEditor(object target, SettingsFieldDescriptor field)
    {
        if (field.PropertyType.IsEnum)
        {
            return CreateEnumEditor(target, field);
        }

        if (field.PropertyType == typeof(string) && field.Options.Count > 0)
        {
            return CreateStringOptionsEditor(target, field);
        }

        if (field.PropertyType == typeof(bool))
        {
            var check = new CheckBox
            {
                IsChecked = (bool?)field.Descriptor.GetValue(target),
                IsEnabled = !field.IsReadOnly,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 8, 0)
            };

            // Each toggle writes immediately, without the validator pass that text boxes get.
            check.Checked += (_, _) => field.Descriptor.SetValue(target, true);
            check.Unchecked += (_, _) => field.Descriptor.SetValue(target, false);
            return check;
        }

        var textBox = new TextBox
        {
            Text = Convert.ToString(field.Descriptor.GetValue(target)) ?? string.Empty,
            IsReadOnly = field.IsReadOnly,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            VerticalContentAlignment = VerticalAlignment.Center,
            Padding = new Thickness(8, 0, 8, 0),
            Foreground = (Brush)Application.Current.FindResource("Brush.Text.Primary")
        };

        // Committing only on lost focus means partial typing is never written. A failure shows an
        // accent border with the error as the tooltip. A later success clears the border and
        // restores the description tooltip.
        textBox.LostFocus += (_, _) =>
        {
            if (TryConvertAndSet(target, field, textBox.Text, out var error))
            {
                textBox.ClearValue(Border.BorderBrushProperty);
                textBox.BorderThickness = new Thickness(0);
                textBox.ToolTip = field.Description;
            }
            else
            {
                textBox.BorderBrush = (Brush)Application.Current.FindResource("Brush.Accent");
                textBox.BorderThickness = new Thickness(1);
                textBox.ToolTip = error;
            }
        };

        return textBox;
    }

    private FrameworkElement CreateEnumEditor(object target, SettingsFieldDescriptor field)
    {
        var enumType = field.PropertyType;
        var currentValue = field.Descriptor.GetValue(target);

        var combo = new ComboBox
        {
            IsEnabled = !field.IsReadOnly,
            MinWidth = 160,
            Margin = new Thickness(8, 2, 8, 2),
            VerticalContentAlignment = VerticalAlignment.Center
        };

        var enumValues = Enum.GetValues(enumType);
        object? selectedItem = null;

        foreach (var raw in enumValues)
        {
            // Keys take the form TypeName.Settings.Member, for example LogLevel.Settings.Debug,
            // with the member name as the fallback. A current value that equals no member leaves
            // the combo without a selection.
            var display = Localize
                ? Loc.T($"{enumType.Name}.Settings.{raw}", raw.ToString()!)
                : raw.ToString()!;
            var item = new EnumComboItem(raw, display);
            combo.Items.Add(item);

            if (Equals(raw, currentValue))
            {
                selectedItem = item;
            }
        }

        // The selection is set before the handler is attached, so the initial selection does not
        // write back to the target.
        combo.SelectedItem = selectedItem;
        combo.SelectionChanged += (_, _) =>
        {
            if (combo.SelectedItem is EnumComboItem selectedEnum)
            {
                field.Descriptor.SetValue(target, selectedEnum.Value);
            }
        };

        return combo;
    }

    private FrameworkElement CreateStringOptionsEditor(object target, SettingsFieldDescriptor field)
    {
        var currentValue = Convert.ToString(field.Descriptor.GetValue(target)) ?? string.Empty;

        var combo = new ComboBox
        {
            IsEnabled = !field.IsReadOnly,
            MinWidth = 160,
            Margin = new Thickness(8, 2, 8, 2),
            VerticalContentAlignment = VerticalAlignment.Center
        };

        StringComboItem? selectedItem = null;

        foreach (var option in field.Options)
        {
            // The key uses the property name rather than a type name. For example, property Theme
            // with option Dark gives Theme.Settings.Dark.
            var display = Localize
                ? Loc.T(field.Name + ".Settings." + option, option)
                : option;
            var item = new StringComboItem(option, display);
            combo.Items.Add(item);

            // Matching is ordinal and case-sensitive, so "dark" does not select "Dark", and the
            // combo starts empty.
            if (string.Equals(option, currentValue, StringComparison.Ordinal))
            {
                selectedItem = item;
            }
        }

        combo.SelectedItem = selectedItem;
        combo.SelectionChanged += (_, _) =>
        {
            if (combo.SelectedItem is StringComboItem item)
            {
                field.Descriptor.SetValue(target, item.Value);
            }
        };

        return combo;
    }

    /// <summary>
    /// The numeric Parse calls use the current culture. For example, empty text for an int throws
    /// FormatException, and "99999999999" for an int throws OverflowException; both messages become
    /// the error. Only these and InvalidCastException are caught, so other exceptions propagate.
    /// The value is set before validation, so it stays on the target even when the validator
    /// reports an error for this field.
    /// </summary>
    private static bool TryConvertAndSet(object target, SettingsFieldDescriptor field, string text, out string? error)
    {
        error = null;
        try
        {
            var value = field.PropertyType switch
            {
                not null when field.PropertyType == typeof(string) => text,
                not null when field.PropertyType == typeof(int) => int.Parse(text),
                not null when field.PropertyType == typeof(long) => long.Parse(text),
                not null when field.PropertyType == typeof(double) => double.Parse(text),
                not null when field.PropertyType == typeof(float) => float.Parse(text),
                not null when field.PropertyType == typeof(decimal) => decimal.Parse(text),
                _ => Convert.ChangeType(text, field.PropertyType)
            };

            field.Descriptor.SetValue(target, value);
            // The validator checks the whole object, and only the entry keyed by this property's
            // name counts as this field's error.
            var propertyErrors = SettingsFormValidator.GetPropertyErrors(target);
            if (propertyErrors.TryGetValue(field.Name, out var propertyError))
            {
                error = propertyError;
                return false;
            }

            return true;
        }
        catch (FormatException ex)
        {
            error = ex.Message;
            return false;
        }
        catch (OverflowException ex)
        {
            error = ex.Message;
            return false;
        }
        catch (InvalidCastException ex)
        {
            error = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// These five types match the dedicated parse branches in TryConvertAndSet. Other numeric types
    /// such as short or byte are filtered out and never shown.
    /// </summary>
    private static bool IsSimpleNumeric(Type type)
    {
        return type == typeof(int) || type == typeof(long) || type == typeof(double) ||
               type == typeof(float) || type == typeof(decimal);
    }

    /// <summary>
    /// A ComboBox without an item template displays ToString, so the localized text is shown while
    /// Value keeps the boxed enum member that gets written back.
    /// </summary>
    private sealed class EnumComboItem(object value, string display)
    {
        public object Value { get; } = value;
        public override string ToString() => display;
    }

    /// <summary>
    /// Keeps the raw option string for writing back, separate from the possibly localized display
    /// text.
    /// </summary>
    private sealed class StringComboItem(string value, string display)
    {
        public string Value { get; } = value;
        public override string ToString() => display;
    }

    /// <summary>
    /// Holds everything one row needs. Descriptor performs the reads and writes on the target, and
    /// Name is the key used to look up validator errors.
    /// </summary>
    private sealed record SettingsFieldDescriptor(
        string Name,
        string DisplayName,
        string Category,
        string Description,
        int Order,
        bool IsReadOnly,
        Type PropertyType,
        IReadOnlyList<string> Options,
        System.ComponentModel.PropertyDescriptor Descriptor);
}
