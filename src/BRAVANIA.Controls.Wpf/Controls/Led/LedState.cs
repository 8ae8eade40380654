/*
 * Lists LED indicator states: off, steady on, and three blink speeds.
 */
namespace BRAVANIA.Controls.Wpf.Controls;

public enum LedState
{
    Off,
    On,
    Blink,
    SlowBlink,
    FastBlink
}
