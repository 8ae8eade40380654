/*
 * Shows log entries in a list and watches the bound collection's change notifications. It uses
 * them to toggle an empty-state hint and, optionally, to scroll to the newest entry. Setting
 * ItemsSource unhooks the previous collection, passes the new one to the inner list, and hooks it
 * if it raises CollectionChanged. The subscription is dropped on Unloaded and restored on Loaded,
 * so at most one collection is observed, and only while the control is in the visual tree.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using NotifyCollectionChangedEventArgs = System.Collections.Specialized.NotifyCollectionChangedEventArgs;
using NotifyCollectionChangedEventHandler = System.Collections.Specialized.NotifyCollectionChangedEventHandler;

namespace BRAVANIA.Controls.Wpf.Controls;

/// <summary>
/// 타임스탬프 + 레벨 뱃지 + 메시지로 구성된 로그 뷰어.
/// </summary>
public partial class BRAVANIALogViewer : UserControl
{
    /// <summary>
    /// The collection currently subscribed to, or null. UnsubscribeCollection runs before every new
    /// subscription so the handler is never attached twice.
    /// </summary>
    private INotifyCollectionChanged? _observedCollection;

    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(BRAVANIALogViewer),
            new FrameworkPropertyMetadata(null, OnItemsSourceChanged));

    public static readonly DependencyProperty AutoScrollToEndProperty =
        DependencyProperty.Register(nameof(AutoScrollToEnd), typeof(bool), typeof(BRAVANIALogViewer),
            new PropertyMetadata(true));

    public static readonly DependencyProperty TimestampColumnWidthProperty =
        DependencyProperty.Register(nameof(TimestampColumnWidth), typeof(double), typeof(BRAVANIALogViewer),
            new PropertyMetadata(90.0));

    public static readonly DependencyProperty TimestampFormatProperty =
        DependencyProperty.Register(nameof(TimestampFormat), typeof(string), typeof(BRAVANIALogViewer),
            new PropertyMetadata("HH:mm:ss.fff"));

    public static readonly DependencyProperty LevelColumnWidthProperty =
        DependencyProperty.Register(nameof(LevelColumnWidth), typeof(double), typeof(BRAVANIALogViewer),
            new PropertyMetadata(50.0));

    public BRAVANIALogViewer()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            // Unsubscribing first keeps a single handler when ItemsSource was already subscribed
            // while unloaded, or when Loaded fires again.
            UnsubscribeCollection();
            SubscribeCollection(ItemsSource);
            UpdateEmptyHint();
        };
        Unloaded += (_, _) => UnsubscribeCollection();
    }

    public IEnumerable? ItemsSource
    {
        get => (IEnumerable?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public bool AutoScrollToEnd
    {
        get => (bool)GetValue(AutoScrollToEndProperty);
        set => SetValue(AutoScrollToEndProperty, value);
    }

    public double TimestampColumnWidth
    {
        get => (double)GetValue(TimestampColumnWidthProperty);
        set => SetValue(TimestampColumnWidthProperty, value);
    }

    public string TimestampFormat
    {
        get => (string)GetValue(TimestampFormatProperty);
        set => SetValue(TimestampFormatProperty, value);
    }

    public double LevelColumnWidth
    {
        get => (double)GetValue(LevelColumnWidthProperty);
        set => SetValue(LevelColumnWidthProperty, value);
    }

    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var viewer = (BRAVANIALogViewer)d;
        viewer.UnsubscribeCollection();
        // A value that is not an IEnumerable becomes null, which clears the list.
        viewer.PART_LogList.ItemsSource = e.NewValue as IEnumerable;
        // A plain IEnumerable without change notifications is shown but not observed. The hint
        // then refreshes only on a new source or on load.
        viewer.SubscribeCollection(e.NewValue);
        viewer.UpdateEmptyHint();
    }

    private void SubscribeCollection(object? source)
    {
        if (source is not INotifyCollectionChanged observable)
            return;

        _observedCollection = observable;
        _observedCollection.CollectionChanged += OnCollectionChanged;
    }

    private void UnsubscribeCollection()
    {
        if (_observedCollection is null)
            return;

        _observedCollection.CollectionChanged -= OnCollectionChanged;
        _observedCollection = null;
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateEmptyHint();
        // AutoScrollToEnd is read on every change, so toggling it takes effect from the next
        // notification.
        if (!AutoScrollToEnd || PART_LogList.Items.Count == 0)
            return;

        // The scroll is posted to the dispatcher so it runs after the list has processed the
        // change. The count is checked again because the collection may have been emptied before
        // the callback runs.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            if (PART_LogList.Items.Count == 0)
                return;
            var last = PART_LogList.Items[PART_LogList.Items.Count - 1];
            PART_LogList.ScrollIntoView(last);
        }));
    }

    private void UpdateEmptyHint()
    {
        // A null Items collection counts as empty and shows the hint.
        var count = PART_LogList.Items?.Count ?? 0;
        PART_EmptyHint.Visibility = count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }
}
