/*
 * Compares two snapshots of communication failures or alarms and returns, through the ref
 * parameters, the items found only in the new list and the items found only in the old list.
 */
using AspectAlarmNotifier.Models;
using System.Collections.Generic;
using System.Linq;

namespace AspectAlarmNotifier.Helpers
{
  static class ModelHelper
  {
    public static void ListCommunicationFailureDifferences(List<CommunicationFailureDataModel> newList, List<CommunicationFailureDataModel> oldList, ref List<CommunicationFailureDataModel> newItems, ref List<CommunicationFailureDataModel> oldItems)
    {
      newItems = newList.Where(a => !oldList.Any(b => a.Target.Hash == b.Target.Hash)).ToList();
      oldItems = oldList.Where(a => !newList.Any(b => a.Target.Hash == b.Target.Hash)).ToList();
    }

    public static void ListAlarmDifferences(List<AlarmDataModel> newList, List<AlarmDataModel> oldList, ref List<AlarmDataModel> newItems, ref List<AlarmDataModel> oldItems)
    {
      // Alarms match only when both Id and Target.Hash agree, so the same Id on a different target
      // counts as new. Each item scans the whole other list.
      newItems = newList.Where(a => !oldList.Any(b => a.Id == b.Id && a.Target.Hash == b.Target.Hash)).ToList();
      oldItems = oldList.Where(a => !newList.Any(b => a.Id == b.Id && a.Target.Hash == b.Target.Hash)).ToList();
    }
  }
}
