/*
 * Window and collection helpers for the WPF side. BringToFront restores, activates and focuses a
 * window. ShowOrBringToFront uses it to reuse an open window of a given type rather than open a
 * second one. Sort reorders an ObservableCollection in place with Move, so bound views receive
 * move notifications rather than a reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace AspectAlarmNotifier.Helpers
{
  static class Utility
  {
    public static void BringToFront(Window instance)
    {
      if (instance.WindowState == WindowState.Minimized)
      {
        instance.WindowState = WindowState.Normal;
      }

      instance.Activate();

      // Can't reliably bring a window to the front. See http://www.codeproject.com/Articles/670373/Pop-up-a-WPF-application-window-from-a-Notificatio

      instance.Topmost = true;

      // Turning Topmost off right after setting it leaves the window raised but not pinned above
      // other windows.
      instance.Topmost = false;

      instance.Focus();
    }

    /// <summary>
    /// Keeps one window of each kind: brings the open one to the front, else shows a new one.
    /// </summary>
    public static void ShowOrBringToFront<T>(Func<T> create) where T : Window
    {
      var open = Application.Current.Windows.OfType<T>().FirstOrDefault();
      if (open != null)
      {
        BringToFront(open);
      }
      else
      {
        create().Show();
      }
    }

    public static void LaunchWebSite(string url)
    {
      Process.Start(url);
    }

    public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
    {
      var sortableList = new List<T>(collection);
      sortableList.Sort(comparison);

      // Each pass moves the item that belongs at index i into place, and the earlier slots are
      // already final. For example, [c,a,b] sorts to [a,b,c]. At i=0, a moves from 1 to 0, giving
      // [a,c,b]. At i=1, b moves from 2 to 1, giving [a,b,c].
      for (int i = 0; i < sortableList.Count; i++)
      {
        collection.Move(collection.IndexOf(sortableList[i]), i);
      }
    }
  }
}
