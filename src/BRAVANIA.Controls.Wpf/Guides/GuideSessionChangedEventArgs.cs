/*
 * Event data carrying the snapshot that GuideService publishes on each state change of a guide
 * session.
 */
using System;

namespace BRAVANIA.Controls.Wpf.Guides;

public sealed class GuideSessionChangedEventArgs : EventArgs
{
    public GuideSessionChangedEventArgs(GuideSessionSnapshot snapshot)
    {
        Snapshot = snapshot;
    }

    public GuideSessionSnapshot Snapshot { get; }
}
