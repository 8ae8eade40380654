/*
 * Extends the toolkit's observable base so property-changed notifications can be held back during
 * a batch, and adds a double setter that ignores changes within a tolerance. BatchUpdate raises a
 * nesting counter that OnPropertyChanged checks; while it is nonzero, property names collect in a
 * set. When the outermost batch ends, each distinct name is raised once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BRAVANIA.Controls.Wpf.Mvvm
{
    /// <summary>
    /// WPF-side base that wraps CommunityToolkit.Mvvm.ComponentModel.ObservableObject and
    /// adds two WPF-specific capabilities: tolerance-based double setter and batch-update
    /// notification suspension.
    /// </summary>
    public abstract class ObservableObject : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        private int _notificationSuspendCount;
        /// <summary>
        /// Created on the first deferred notification and reset to null at flush.
        /// </summary>
        private HashSet<string?>? _pendingProperties;

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_notificationSuspendCount > 0)
            {
                // Batch update in flight: defer the notification. Multiple updates of the same
                // property collapse to one notification at flush time.
                _pendingProperties ??= new HashSet<string?>();
                _pendingProperties.Add(e.PropertyName);
                return;
            }

            base.OnPropertyChanged(e);
        }

        protected bool SetProperty(ref double field, double value, double tolerance, [CallerMemberName] string? propertyName = null)
        {
            // Example: field 1.0, value 1.0005, tolerance 0.001 gives a difference of 0.0005, so
            // nothing is stored and false is returned.
            if (Math.Abs(field - value) <= tolerance)
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void BatchUpdate(Action action)
        {
            _notificationSuspendCount++;
            try
            {
                action();
            }
            finally
            {
                // Runs in finally, so the batch still closes and flushes when the action throws.
                _notificationSuspendCount--;
                if (_notificationSuspendCount == 0 && _pendingProperties is not null)
                {
                    var pending = _pendingProperties;
                    // Detached first, so a handler that starts its own batch gets a fresh set
                    // rather than changing the one being enumerated.
                    _pendingProperties = null;
                    foreach (var name in pending)
                    {
                        // Goes straight to base, and the flush order is not guaranteed to match
                        // the order of the changes.
                        base.OnPropertyChanged(new PropertyChangedEventArgs(name));
                    }
                }
            }
        }
    }
}
