/*
 * Declares six setting keys; underlying values run from zero in declaration order.
 */
namespace VarispeedDemo.SoundTouch
{
    enum SoundTouchSettings { UseAaFilter, AaFilterLength, UseQuickSeek, SequenceMs, SeekWindowMs, OverlapMs }
}
