using System.Drawing;
using System.Resources;

namespace AspectAlarmNotifier.Properties
{
    /// <summary>
    /// Strongly typed access to the icons in Properties/Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static readonly ResourceManager _resourceManager = new ResourceManager("AspectAlarmNotifier.Properties.Resources", typeof(Resources).Assembly);

        internal static Icon AlarmIcon => (Icon)_resourceManager.GetObject("AlarmIcon");

        internal static Icon NoAlarmIcon => (Icon)_resourceManager.GetObject("NoAlarmIcon");
    }
}
