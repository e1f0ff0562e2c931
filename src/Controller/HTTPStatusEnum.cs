/*
 * Names the outcomes of communicating with an Aspect target, each carrying a Description string
 * meant as a message for the user.
 */
using System.ComponentModel;
using AspectAlarmNotifier.Helpers;

namespace AspectAlarmNotifier.Controller
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum HTTPStatusEnum
    {
        [Description("Communication is successful.")]
        OK,

        [Description("IP or DNS lookup failure.  Check Host Name.")]
        DNSLookupError,

        /// <summary>
        /// Like DNSLookupError, this message also tells the user to check the host name.
        /// </summary>
        [Description("Could not access target.  Check Host Name.")]
        RequestFailed,

        [Description("Login failed.  Check user/password.")]
        LoginFailed,

        [Description("Aspect target returned invalid data.")]
        InvalidResponse,
    }
}
