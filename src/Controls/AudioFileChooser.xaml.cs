/*
 * Lets the user pick an audio file. The button opens an open-file dialog limited by the Filter
 * property, and a confirmed choice is written to Text. Both are dependency properties that bind
 * two-way by default, so the chosen path flows back to whatever Text is bound to.
 */
using System.Windows;
using System.Windows.Controls;

namespace AspectAlarmNotifier.Controls
{
  public partial class AudioFileChooser : UserControl
  {
    public AudioFileChooser()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Two-way by default, so a binding on Text receives the path set by Button_Click without
    /// declaring Mode=TwoWay.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
    "Text", typeof(string), typeof(AudioFileChooser),
    new FrameworkPropertyMetadata(null,
      FrameworkPropertyMetadataOptions.BindsTwoWayByDefault |
      FrameworkPropertyMetadataOptions.Journal)
  );

    public static readonly DependencyProperty FilterProperty = DependencyProperty.Register(
    "Filter", typeof(string), typeof(AudioFileChooser),
    new FrameworkPropertyMetadata(null,
      FrameworkPropertyMetadataOptions.BindsTwoWayByDefault |
      FrameworkPropertyMetadataOptions.Journal)
  );

    public string Text
    {
      get { return GetValue(TextProperty)  as string; }
      set { SetValue(TextProperty, value); }
    }

    public string Filter
    {
      get => GetValue(FilterProperty) as string;
      set => SetValue(FilterProperty, value);
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      var fileDialog = new Microsoft.Win32.OpenFileDialog();
      fileDialog.Filter = Filter;
      var result = fileDialog.ShowDialog();
      // ShowDialog returns a nullable bool; cancelling or closing the dialog gives false, which
      // leaves Text unchanged.
      if (result == true)
      {
        Text = fileDialog.FileName;
      }
    }
  }
}
