/*
 * Wraps one Alarm as flat display strings for a list row. Values are refreshed in place through
 * Update, which also runs from the constructor. Every setter raises change notifications, so a row
 * that is already bound follows later updates to the same alarm.
 */
namespace BRAVANIA.Controls.Wpf.ViewModels;

using BRAVANIA.Core.Models;
using BRAVANIA.Controls.Wpf.Mvvm;
using System;

public sealed class CockpitAlarmItemViewModel : ObservableObject
{
    private DateTime _occurredTime;

    private string _level = string.Empty;

    private string _message = string.Empty;

    private string _source = string.Empty;

    public string AlarmId { get; private set; } = string.Empty;

    public CockpitAlarmItemViewModel(Alarm alarm)
    {
        Update(alarm);
    }

    public string Source
    {
        get => this._source;
        private set => this.SetProperty(ref this._source, value, nameof(this.Source));
    }

    public string Level
    {
        get => this._level;
        private set => this.SetProperty(ref this._level, value, nameof(this.Level));
    }

    public string Message
    {
        get => this._message;
        private set => this.SetProperty(ref this._message, value, nameof(this.Message));
    }

    public DateTime OccurredTime
    {
        get => this._occurredTime;
        private set
        {
            if (this.SetProperty(ref this._occurredTime, value, nameof(this.OccurredTime)))
            {
                this.OnPropertyChanged(nameof(this.OccurredTimeText));
            }
        }
    }
    /// <summary>
    /// An unset time (DateTime default) shows as empty text. Otherwise only the clock part is
    /// shown, so 2:05:09 PM appears as "14:05:09".
    /// </summary>
    public string OccurredTimeText => this._occurredTime == default ? string.Empty : this._occurredTime.ToString("HH:mm:ss");

    public void Update(Alarm alarm)
    {
        // A null alarm leaves all current values as they are.
        if (alarm == null)
        {
            return;
        }

        this.AlarmId = alarm.AlarmId;
        this.Level = alarm.Level.ToString();
        // Falls back to AlarmId when there is no message text, so a row never has an empty message
        // just because MessageInfo is missing.
        this.Message = alarm.MessageInfo?.DefaultText ?? alarm.AlarmId;
        // An empty SourceKey counts as missing, the same as a null one. In both cases Category is
        // shown.
        this.Source = !string.IsNullOrEmpty(alarm.SourceInfo?.SourceKey) ? alarm.SourceInfo.SourceKey : alarm.Category;
        this.OccurredTime = alarm.OccurredTime;
    }
}
