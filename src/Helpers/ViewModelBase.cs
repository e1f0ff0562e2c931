/*
 * Base for view models that raises PropertyChanged and uses the calling member's name when no
 * property name is passed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AspectAlarmNotifier.Helpers
{
  public class ViewModelBase : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
