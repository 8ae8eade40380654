/*
 * Finds guide targets in a WPF element tree by the key read through Guide.GetTargetKey, without
 * depending on control types. FindTarget searches down from a root for a loaded element during
 * playback, and FindNearestTarget walks up from a clicked element during recording. ReadTarget
 * copies an element's guide properties into a GuideTarget, while GetElementRect and BringIntoView
 * help place a highlight over a found element. Both walks combine visual and logical links, so
 * content that is not yet in the visual tree is still reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace BRAVANIA.Controls.Wpf.Guides;

/// <summary>
/// 引导目标定位器。只按 Guide.TargetKey 查找元素，避免引导层依赖具体控件类型。
/// </summary>
public sealed class GuideTargetLocator
{
    public FrameworkElement? FindTarget(DependencyObject root, string targetKey)
    {
        // A null root or a blank key returns null without walking the tree.
        if (root is null || string.IsNullOrWhiteSpace(targetKey))
        {
            return null;
        }

        foreach (var dependencyObject in EnumerateVisualTree(root))
        {
            if (!string.Equals(Guide.GetTargetKey(dependencyObject), targetKey, StringComparison.Ordinal))
            {
                continue;
            }

            // A match that is not loaded, or is not a FrameworkElement, is passed over and the
            // search continues, so the first loaded match in walk order wins.
            if (dependencyObject is FrameworkElement element && element.IsLoaded)
            {
                return element;
            }
        }

        return null;
    }

    public FrameworkElement? FindNearestTarget(DependencyObject source)
    {
        // Keyed elements whose AllowRecord is false are skipped and the walk continues upward, so
        // an enclosing keyed element can be recorded instead. Null is returned once the top of the
        // tree is passed.
        for (var current = source; current is not null; current = GetParent(current))
        {
            if (string.IsNullOrWhiteSpace(Guide.GetTargetKey(current)))
            {
                continue;
            }

            if (current is FrameworkElement element && Guide.GetAllowRecord(element))
            {
                return element;
            }
        }

        return null;
    }

    public GuideTarget? ReadTarget(DependencyObject? element)
    {
        if (element is null)
        {
            return null;
        }

        // Returns null for a null element or a blank key; every other property is read as it
        // stands.
        var key = Guide.GetTargetKey(element);
        if (string.IsNullOrWhiteSpace(key))
        {
            return null;
        }

        return new GuideTarget
        {
            Key = key,
            DisplayNameKey = Guide.GetDisplayNameKey(element),
            Scope = Guide.GetScope(element),
            RiskLevel = Guide.GetRiskLevel(element),
            AllowRecord = Guide.GetAllowRecord(element)
        };
    }

    public Rect GetElementRect(FrameworkElement target, FrameworkElement relativeTo)
    {
        // Unloaded elements, or ones with zero width or height, give Rect.Empty.
        if (!target.IsLoaded || !relativeTo.IsLoaded || target.ActualWidth <= 0 || target.ActualHeight <= 0)
        {
            return Rect.Empty;
        }

        try
        {
            // TransformToAncestor throws InvalidOperationException when relativeTo is not an
            // ancestor of target, and that case gives Rect.Empty. The result is in relativeTo's
            // coordinates: a 100×30 element offset by (20, 40), with no other transforms, gives
            // (20, 40, 100, 30).
            var transform = target.TransformToAncestor(relativeTo);
            return transform.TransformBounds(new Rect(0, 0, target.ActualWidth, target.ActualHeight));
        }
        catch (InvalidOperationException)
        {
            return Rect.Empty;
        }
    }

    public void BringIntoView(FrameworkElement target)
    {
        // Each side is at least 1, so a zero-sized element still requests a 1×1 area.
        target.BringIntoView(new Rect(0, 0, Math.Max(1, target.ActualWidth), Math.Max(1, target.ActualHeight)));
    }

    private static IEnumerable<DependencyObject> EnumerateVisualTree(DependencyObject root)
    {
        // An explicit stack gives a depth-first, pre-order walk without recursion.
        var stack = new Stack<DependencyObject>();
        stack.Push(root);

        while (stack.Count > 0)
        {
            var current = stack.Pop();
            yield return current;

            if (current is Visual or Visual3D)
            {
                // Children are pushed last to first, so they are popped in their visual order.
                for (var i = VisualTreeHelper.GetChildrenCount(current) - 1; i >= 0; i--)
                {
                    stack.Push(VisualTreeHelper.GetChild(current, i));
                }
            }

            // Content and item objects are pushed as well, which reaches elements whose visuals
            // are not generated yet. An object reachable through both visual and logical links is
            // visited twice.
            if (current is ContentControl contentControl && contentControl.Content is DependencyObject logicalContent)
            {
                stack.Push(logicalContent);
            }

            if (current is ItemsControl itemsControl)
            {
                foreach (var item in itemsControl.Items)
                {
                    if (item is DependencyObject dependencyObject)
                    {
                        stack.Push(dependencyObject);
                    }
                }
            }
        }
    }

    private static DependencyObject? GetParent(DependencyObject current)
    {
        if (current is Visual or Visual3D)
        {
            // The visual parent is tried first; the logical parent covers objects that are not
            // Visual or Visual3D and visuals that have no visual parent.
            var visualParent = VisualTreeHelper.GetParent(current);
            if (visualParent is not null)
            {
                return visualParent;
            }
        }

        return LogicalTreeHelper.GetParent(current);
    }
}
