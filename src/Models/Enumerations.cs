using System.ComponentModel;
using AspectAlarmNotifier.Helpers;

namespace AspectAlarmNotifier.Models
{
    /// <summary>
    /// Picks the direction of the priority filter; both are strict, so an alarm whose priority
    /// equals the target's passes neither.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum PriorityComparisonEnum
    {
        [Description("Greater Than")]
        GreaterThan,

        [Description("Less Than")]
        LessThan
    }

    /// <summary>
    /// Members are ordered from quietest to noisiest; the two Continuous modes differ only in
    /// whether new alarms sound while snoozed.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum SoundModeEnum
    {
        [Description("Never")]
        None,

        [Description("Once per new alarm")]
        Once,

        [Description("Continuously / New alarms while snoozed")]
        Continuous_SnoozeNewAlarmSound,

        [Description("Continuously / Never on new alarms while snoozed")]
        Continuous_SnoozeNoSound,
    }
}
