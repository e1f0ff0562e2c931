/*
 * Offers snooze lengths whose underlying integer values equal the duration in minutes, each with a
 * readable Description label.
 */
using System.ComponentModel;
using AspectAlarmNotifier.Helpers;

namespace AspectAlarmNotifier.ViewModels
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum SnoozeDurationEnum
    {
        [Description("5 minutes")]
        FiveMinutes = 5,

        [Description("15 minutes")]
        FifteenMinutes = 15,

        [Description("1 hour")]
        OneHour = 60
    }
}
