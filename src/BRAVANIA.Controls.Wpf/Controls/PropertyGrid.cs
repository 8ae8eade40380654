/*
 * A WPF control that reflects over the object in SelectedObject through TypeDescriptor and shows
 * each browsable property as a PropertyItem row in a templated ItemsControl. Applying the
 * template, setting SelectedObject or toggling ShowCategory all call RebuildUI, which recreates
 * every row; nothing appears until the template supplies PART_ItemsHost. Each row's ValueChanged
 * handler converts the edited value to the property's type and writes it back by reflection,
 * reloading the object's value if that throws. Focus entering a row shows that row's description
 * in PART_Description.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BRAVANIA.Controls.Wpf.Localization;
using BRAVANIA.Controls.Wpf.Mvvm;

namespace BRAVANIA.Controls.Wpf
{
    /// <summary>
    /// 仿 WinForms PropertyGrid 的 WPF 控件。
    /// 支援物件屬性反射與分類。
    /// </summary>
    public class PropertyGrid : Control
    {
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register(
                nameof(SelectedObject),
                typeof(object),
                typeof(PropertyGrid),
                new PropertyMetadata(null, OnSelectedObjectChanged));

        public static readonly DependencyProperty ShowCategoryProperty =
            DependencyProperty.Register(
                nameof(ShowCategory),
                typeof(bool),
                typeof(PropertyGrid),
                new PropertyMetadata(true, OnLayoutPropertyChanged));

        /// <summary>
        /// Unlike SelectedObject and ShowCategory, this has no change callback, so changing it
        /// never rebuilds the rows.
        /// </summary>
        public static readonly DependencyProperty NameColumnWidthProperty =
            DependencyProperty.Register(
                nameof(NameColumnWidth),
                typeof(double),
                typeof(PropertyGrid),
                new PropertyMetadata(140.0));

        public static readonly DependencyProperty DescriptionVisibilityProperty =
            DependencyProperty.Register(
                nameof(DescriptionVisibility),
                typeof(Visibility),
                typeof(PropertyGrid),
                new PropertyMetadata(Visibility.Collapsed));

        public object? SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }

        public bool ShowCategory
        {
            get => (bool)GetValue(ShowCategoryProperty);
            set => SetValue(ShowCategoryProperty, value);
        }

        public double NameColumnWidth
        {
            get => (double)GetValue(NameColumnWidthProperty);
            set => SetValue(NameColumnWidthProperty, value);
        }

        public Visibility DescriptionVisibility
        {
            get => (Visibility)GetValue(DescriptionVisibilityProperty);
            set => SetValue(DescriptionVisibilityProperty, value);
        }

        /// <summary>
        /// One list reused across rebuilds, so CollectionViewSource hands back the same default
        /// view for it each time.
        /// </summary>
        private readonly List<PropertyItem> _items = new();
        private ItemsControl? _itemsHost;
        private TextBlock? _descriptionBlock;

        static PropertyGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PropertyGrid),
                new FrameworkPropertyMetadata(typeof(PropertyGrid)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _itemsHost = GetTemplateChild("PART_ItemsHost") as ItemsControl;
            _descriptionBlock = GetTemplateChild("PART_Description") as TextBlock;
            // GotFocus bubbles, so this single handler on the host sees focus reaching any editor
            // inside any row, whose DataContext is its PropertyItem.
            _itemsHost?.AddHandler(GotFocusEvent, new RoutedEventHandler((_, e) =>
            {
                if ((e.OriginalSource as FrameworkElement)?.DataContext is PropertyItem item)
                    UpdateDescription(item);
            }));
            // SelectedObject may have been set before the template existed, when RebuildUI
            // returned early at the null host check, so rows are built here.
            RebuildUI();
        }

        private static void OnSelectedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PropertyGrid grid)
                grid.RebuildUI();
        }

        private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PropertyGrid grid)
                grid.RebuildUI();
        }

        private void RebuildUI()
        {
            _items.Clear();

            if (_itemsHost is null)
                return;

            object? obj = SelectedObject;
            if (obj is null)
            {
                _itemsHost.ItemsSource = null;
                return;
            }

            // GetProperties honours custom type descriptors, and IsBrowsable is false for
            // properties marked Browsable(false), which are skipped.
            var props = TypeDescriptor.GetProperties(obj);
            foreach (PropertyDescriptor pd in props)
            {
                if (!pd.IsBrowsable)
                    continue;

                // A property with no explicit category carries the default category name, which is
                // replaced by the localized "Other" label so such properties group together. Value
                // is read once here and not refreshed from the object afterwards.
                var item = new PropertyItem
                {
                    Name = pd.Name,
                    DisplayName = pd.DisplayName ?? pd.Name,
                    Category = pd.Category == CategoryAttribute.Default.Category ? Loc.T("Controls.CategoryOther", "其他") : pd.Category,
                    Description = pd.Description,
                    IsReadOnly = pd.IsReadOnly,
                    PropertyType = pd.PropertyType,
                    Value = pd.GetValue(obj)
                };

                // Looked up by name on the runtime type; when no such CLR property exists this
                // stays null and the handler below never writes edits back.
                item.PropertyInfo = obj.GetType().GetProperty(pd.Name);

                // The closure captures obj, so edits always go to the object that was selected
                // when this row was built.
                item.ValueChanged += (s, _) =>
                {
                    if (s is PropertyItem pi && !pi.IsReadOnly && pi.PropertyInfo is not null)
                    {
                        try
                        {
                            var targetType = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
                            // For int? an edited "" has target int, which differs from int?, so
                            // null is written; a string "Left" for an enum property goes through
                            // Enum.Parse; otherwise "42" for int becomes 42 through
                            // Convert.ChangeType.
                            object? newVal = pi.Value is "" && targetType != pi.PropertyType ? null
                                : pi.Value is string text && targetType.IsEnum ? Enum.Parse(targetType, text)
                                : Convert.ChangeType(pi.Value, targetType);
                            pi.PropertyInfo.SetValue(obj, newVal);
                        }
                        catch
                        {
                            // Assigning the value read back from the object raises ValueChanged
                            // again, so this handler runs once more with that value.
                            pi.Value = pi.PropertyInfo.GetValue(obj);
                        }
                    }
                };

                _items.Add(item);
            }

            if (ShowCategory)
            {
                // The default view is shared across rebuilds, so old group and sort descriptions
                // are cleared before new ones are added, or they would pile up.
                ICollectionView view = CollectionViewSource.GetDefaultView(_items);
                view.GroupDescriptions.Clear();
                view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(PropertyItem.Category)));
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription(nameof(PropertyItem.Category), ListSortDirection.Ascending));
                view.SortDescriptions.Add(new SortDescription(nameof(PropertyItem.DisplayName), ListSortDirection.Ascending));
                _itemsHost.ItemsSource = view;
            }
            else
            {
                // Without categories the host gets a plain copy ordered by display name, with no
                // grouping.
                var sorted = _items.OrderBy(x => x.DisplayName).ToList();
                _itemsHost.ItemsSource = sorted;
            }
        }

        internal void UpdateDescription(PropertyItem item)
        {
            if (_descriptionBlock is not null)
            {
                // With the built-in format, a row named "Width" of type Double and no description
                // shows "Width (Double)".
                _descriptionBlock.Text = !string.IsNullOrEmpty(item.Description) ? item.Description :
                    string.Format(Loc.T("Controls.DescriptionFallbackFormat", "{0} ({1})"), item.DisplayName, item.PropertyType.Name);
            }
        }
    }

    /// <summary>
    /// Row model for one reflected property; the grid fills it in and listens to ValueChanged to
    /// push edits back to the selected object.
    /// </summary>
    public sealed class PropertyItem : ObservableObject
    {
        public string Name { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string Category { get; set; } = Loc.T("Controls.CategoryOther", "其他");
        public string? Description { get; set; }
        public bool IsReadOnly { get; set; }
        public Type PropertyType { get; set; } = typeof(object);

        private object? _value;
        public object? Value
        {
            get => _value;
            set
            {
                // ValueChanged fires only when SetProperty reports the value actually changed, so
                // assigning an equal value writes nothing back.
                if (SetProperty(ref _value, value))
                    ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public System.Reflection.PropertyInfo? PropertyInfo { get; set; }

        public event EventHandler? ValueChanged;
    }
}
