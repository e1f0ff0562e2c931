/*
 * Extends the DataGrid combo box column so that both display and editing cells get the column's
 * ItemsSource binding, set directly on each generated element instead of only on the column.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AspectAlarmNotifier.Controls
{
  public class DataGridComboBoxColumnWithBinding : DataGridComboBoxColumn
  {
    protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
    {
      var element = base.GenerateEditingElement(cell, dataItem);
      CopyItemsSource(element);
      return element;
    }

    protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
    {
      var element = base.GenerateElement(cell, dataItem);
      CopyItemsSource(element);
      return element;
    }

    private void CopyItemsSource(FrameworkElement element)
    {
      // Set on the element, the binding's relative path resolves against that element's data
      // context rather than the column's.
      var binding = BindingOperations.GetBinding(this, ItemsSourceProperty);
      BindingOperations.SetBinding(element, ItemsSourceProperty, binding);
    }
  }
}
