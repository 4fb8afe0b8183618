/*
 * Wraps a media element in a user control that shows its button dock while the mouse is over it,
 * rewinds the media to the start when playback ends, and lets a skip button stop playback and hide
 * the grid.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace Quadato.Controls
{
  /// <summary>
  /// Represents a control that contains audio and/or video.
  /// https://msdn.microsoft.com/de-de/library/ms746700(v=vs.110).aspx
  /// </summary>
  public partial class MediaControl : UserControl
  {

    public MediaControl()
    {
      this.InitializeComponent();
    }

    private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
    }

    private void EnterControl(object sender, System.Windows.Input.MouseEventArgs e)
    {
      MediaDock.Visibility = Visibility.Visible;
    }

    private void LeaveControl(object sender, System.Windows.Input.MouseEventArgs e)
    {
      // Hidden keeps the dock's layout space, so the layout does not shift on hover.
      MediaDock.Visibility = Visibility.Hidden;
    }


    private void MediaEnded(object sender, RoutedEventArgs e)
    {
      TimeSpan ts = new TimeSpan(0, 0, 0, 0, 0);
      MediaElement.Position = ts;
    }

    private void ButtonSkip_Click(object sender, RoutedEventArgs e)
    {
      MediaElement.Stop();
      // Collapsed takes the grid out of layout.
      Grid.Visibility = Visibility.Collapsed;
    }

  }
}
