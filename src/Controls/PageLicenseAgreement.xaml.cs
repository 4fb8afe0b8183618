/*
 * Code-behind for the license agreement page: the constructor builds the XAML layout, and the
 * Loaded handler does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Quadato.Controls
{
	/// <summary>
	/// Interaktionslogik für PageLicenseAgreement.xaml
	/// </summary>
	public partial class PageLicenseAgreement : UserControl
	{
		public PageLicenseAgreement()
		{
			this.InitializeComponent();
		}

      private void UserControl_Loaded(object sender, RoutedEventArgs e)
      {
      }
   }
}
