/*
 * Code-behind for an installer page whose XAML defines the named text blocks, expanders, progress
 * bar, browser and grid used here; each public method only changes the visibility, expansion, text
 * or grid row sizes of those elements. SetInfo shows at most one of ten status text blocks and
 * treats each block's XAML text as a format template. The two fields keep the name of the last
 * shown block and its unformatted text so it can be put back on the next call. Apart from that
 * shared SetInfo state, the methods do not depend on each other.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Quadato.Controls
{
	/// <summary>
	/// Interaktionslogik für PageInstall.xaml
	/// </summary>
	public partial class PageInstall : UserControl
	{
      /// <summary>
      /// Unformatted text of the block named by m_LastInfoControl, saved before any placeholder was
      /// filled in; null until SetInfo first shows a recognized block.
      /// </summary>
      private string m_LastInfoText = null;
      /// <summary>
      /// Name of the status block SetInfo showed last; it is not cleared when control is null or
      /// unrecognized, so that block's template is written back again on the next call.
      /// </summary>
      private string m_LastInfoControl = null;

		public PageInstall()
		{
			// Builds the elements declared in PageInstall.xaml; the named elements used by the
			// other methods are not available before this runs.
			this.InitializeComponent();
		}

      /// <summary>
      /// Does nothing when the page is loaded.
      /// </summary>
      private void UserControl_Loaded(object sender, RoutedEventArgs e)
      {
      }

      /// <summary>
      /// Shows the status block named by control after hiding all others, filling its {0}
      /// placeholder from text. For example, if the InstallReady block's XAML text were "Installed
      /// to {0}", SetInfo("InstallReady", "C:\App") displays "Installed to C:\App", and the next
      /// call writes "Installed to {0}" back. A null or unknown control leaves every block hidden.
      /// </summary>
      public void SetInfo(string control = null, string text = null)
      {
         // Hide all ten blocks first so that at most one is visible after this call; Hidden keeps
         // their layout space.
         InstallInfoInstall.Visibility = Visibility.Hidden;
         InstallInfoInstalling.Visibility = Visibility.Hidden;
         InstallInfoInstallReady.Visibility = Visibility.Hidden;
         InstallInfoOutOfDiskSpace.Visibility = Visibility.Hidden;
         InstallInfoOutOfDiskSpaceM.Visibility = Visibility.Hidden;
         InstallInfoModify.Visibility = Visibility.Hidden;
         InstallInfoModifying.Visibility = Visibility.Hidden;
         InstallInfoModifyReady.Visibility = Visibility.Hidden;
         InstallInfoCancelPrepare.Visibility = Visibility.Hidden;
         InstallInfoCancelReady.Visibility = Visibility.Hidden;

         // Put the saved template back into the previously shown block before any Text is read
         // below. Without this, showing the same block twice would read the already formatted
         // text, and its placeholder would be lost.
         if (m_LastInfoControl != null)
         {
            if (m_LastInfoControl.CompareTo("Install") == 0)
               InstallInfoInstall.Text = m_LastInfoText;
            else if (m_LastInfoControl.CompareTo("Installing") == 0)
               InstallInfoInstalling.Text = m_LastInfoText;
            else if (m_LastInfoControl.CompareTo("InstallReady") == 0)
               InstallInfoInstallReady.Text = m_LastInfoText;
            else if (m_LastInfoControl.CompareTo("OutOfDiskSpace") == 0)
               InstallInfoOutOfDiskSpace.Text = m_LastInfoText;
            else if (m_LastInfoControl.CompareTo("OutOfDiskSpaceM") == 0)
               InstallInfoOutOfDiskSpaceM.Text = m_LastInfoText;
            else if (m_LastInfoControl.CompareTo("Modify") == 0)
               InstallInfoModify.Text = m_LastInfoText;
            else if (m_LastInfoControl.CompareTo("Modifying") == 0)
               InstallInfoModifying.Text = m_LastInfoText;
            else if (m_LastInfoControl.CompareTo("ModifyReady") == 0)
               InstallInfoModifyReady.Text = m_LastInfoText;
            else if (m_LastInfoControl.CompareTo("CancelPrepare") == 0)
               InstallInfoCancelPrepare.Text = m_LastInfoText;
            else if (m_LastInfoControl.CompareTo("CancelReady") == 0)
               InstallInfoCancelReady.Text = m_LastInfoText;
         }

         // Each branch records the name and the current template text before overwriting Text, so
         // that the next call can restore it.
         if (control != null)
         {
            if (control.CompareTo("Install") == 0)
            {
               // Install shows its XAML text unchanged, and text is ignored.
               m_LastInfoControl = control;
               m_LastInfoText = InstallInfoInstall.Text;
               InstallInfoInstall.Visibility = Visibility.Visible;
            }
            else if (control.CompareTo("Installing") == 0)
            {
               m_LastInfoControl = control;
               m_LastInfoText = InstallInfoInstalling.Text;
               string str = m_LastInfoText;
               // Unlike the other branches, the format is computed even when text is null, but the
               // result is written only when text is non-null.
               str = string.Format(str, text);
               if (text != null)
                  InstallInfoInstalling.Text = str;
               InstallInfoInstalling.Visibility = Visibility.Visible;
            }
            else if (control.CompareTo("InstallReady") == 0)
            {
               m_LastInfoControl = control;
               m_LastInfoText = InstallInfoInstallReady.Text;
               string str = m_LastInfoText;
               // With null text the template is written back unchanged, so any {0} stays visible.
               if (text != null)
                  str = string.Format(str, text);
               InstallInfoInstallReady.Text = str;
               InstallInfoInstallReady.Visibility = Visibility.Visible;
            }
            else if (control.CompareTo("OutOfDiskSpace") == 0)
            {
               m_LastInfoControl = control;
               m_LastInfoText = InstallInfoOutOfDiskSpace.Text;
               string str = m_LastInfoText;
               if (text != null)
                  str = string.Format(str, text);
               InstallInfoOutOfDiskSpace.Text = str;
               InstallInfoOutOfDiskSpace.Visibility = Visibility.Visible;
            }
            else if (control.CompareTo("OutOfDiskSpaceM") == 0)
            {
               m_LastInfoControl = control;
               m_LastInfoText = InstallInfoOutOfDiskSpaceM.Text;
               string str = m_LastInfoText;
               if (text != null)
                  str = string.Format(str, text);
               InstallInfoOutOfDiskSpaceM.Text = str;
               InstallInfoOutOfDiskSpaceM.Visibility = Visibility.Visible;
            }
            else if (control.CompareTo("Modify") == 0)
            {
               m_LastInfoControl = control;
               m_LastInfoText = InstallInfoModify.Text;
               string str = m_LastInfoText;
               if (text != null)
                  str = string.Format(str, text);
               InstallInfoModify.Text = str;
               InstallInfoModify.Visibility = Visibility.Visible;
            }
            else if (control.CompareTo("Modifying") == 0)
            {
               m_LastInfoControl = control;
               m_LastInfoText = InstallInfoModifying.Text;
               string str = m_LastInfoText;
               if (text != null)
                  str = string.Format(str, text);
               InstallInfoModifying.Text = str;
               InstallInfoModifying.Visibility = Visibility.Visible;
            }
            else if (control.CompareTo("ModifyReady") == 0)
            {
               m_LastInfoControl = control;
               m_LastInfoText = InstallInfoModifyReady.Text;
               string str = m_LastInfoText;
               if (text != null)
                  str = string.Format(str, text);
               InstallInfoModifyReady.Text = str;
               InstallInfoModifyReady.Visibility = Visibility.Visible;
            }
            else if (control.CompareTo("CancelPrepare") == 0)
            {
               // Like Install, the two cancel states ignore text and show their XAML text
               // unchanged.
               m_LastInfoControl = control;
               m_LastInfoText = InstallInfoCancelPrepare.Text;
               InstallInfoCancelPrepare.Visibility = Visibility.Visible;
            }
            else if (control.CompareTo("CancelReady") == 0)
            {
               m_LastInfoControl = control;
               m_LastInfoText = InstallInfoCancelReady.Text;
               InstallInfoCancelReady.Visibility = Visibility.Visible;
            }
         }
      }

      /// <summary>
      /// Replaces the general message line; null clears it to an empty string.
      /// </summary>
      public void SetMessage(string msg = null)
      {
         if (msg != null)
         {
            InstallMessage.Text = msg;
         }
         else
         {
            InstallMessage.Text="";
         }
      }

      /// <summary>
      /// Shows or hides the data-type feature description and its list together; Hidden keeps their
      /// layout space.
      /// </summary>
      public void FeaturesIsVisible(bool isVisible)
      {
         if (isVisible)
         {
            InstallExpanderFeaturesDataTypesInfo.Visibility = Visibility.Visible;
            InstallExpanderFeaturesDataTypesListView.Visibility = Visibility.Visible;
         }
         else
         {
            InstallExpanderFeaturesDataTypesInfo.Visibility = Visibility.Hidden;
            InstallExpanderFeaturesDataTypesListView.Visibility = Visibility.Hidden;
         }
      }

      /// <summary>
      /// Also toggles the UI language selector, which LanguageSelectionComboIsVisible toggles too;
      /// whichever of the two is called last decides its visibility.
      /// </summary>
      public void LanguagesIsVisible(bool isVisible)
      {
         if (isVisible)
         {
            InstallExpanderFeaturesUiLanguagesInfo.Visibility = Visibility.Visible;
            InstallExpanderFeaturesUiLanguagesListView.Visibility = Visibility.Visible;
            InstallExpanderUiLanguageData.Visibility = Visibility.Visible;
         }
         else
         {
            InstallExpanderFeaturesUiLanguagesInfo.Visibility = Visibility.Hidden;
            InstallExpanderFeaturesUiLanguagesListView.Visibility = Visibility.Hidden;
            InstallExpanderUiLanguageData.Visibility = Visibility.Hidden;
         }
      }

      /// <summary>
      /// Shows or hides the progress bar, keeping its layout space when hidden.
      /// </summary>
      public void ProgressIsVisible(bool isVisible)
      {
         if (isVisible)
            InstallProgress.Visibility = Visibility.Visible;
         else
            InstallProgress.Visibility = Visibility.Hidden;
      }

      /// <summary>
      /// Opens or closes the main expander.
      /// </summary>
      public void ActivateExpanderData(bool activate)
      {
         if (activate)
         {
            InstallExpanderButton.IsExpanded = true;
         }
         else
         {
            InstallExpanderButton.IsExpanded = false;
         }
      }

      /// <summary>
      /// Shows or hides the features expander and collapses it in both cases; call
      /// ExpandExpanderFeatures afterwards to open it.
      /// </summary>
      public void ActivateExpanderFeatures(bool activate)
      {
         if (activate)
         {
            InstallExpanderFeaturesControl.Visibility = Visibility.Visible;
            InstallExpanderFeaturesButton.IsExpanded = false;
         }
         else
         {
            InstallExpanderFeaturesControl.Visibility = Visibility.Hidden;
            InstallExpanderFeaturesButton.IsExpanded = false;
         }
      }

      /// <summary>
      /// Opens or closes the features expander without changing its visibility, so opening it is
      /// only seen after ActivateExpanderFeatures(true).
      /// </summary>
      public void ExpandExpanderFeatures(bool expand)
      {
         if (expand)
            InstallExpanderFeaturesButton.IsExpanded = true;
         else
            InstallExpanderFeaturesButton.IsExpanded = false;

      }

      /// <summary>
      /// When activating, shows InstallCompanyRepresentation. If file names an existing file, it
      /// also loads that file into the browser, sizes grid row 2 to its content and gives row 3 the
      /// remaining height. If the file is missing, the element is still shown, but the browser is
      /// not navigated and the rows keep their sizes. Deactivating hides the element and swaps the
      /// row sizes back, so row 2 takes the remaining height.
      /// </summary>
      public void ActivateCompanyRepresentation(string file, bool activate = true)
      {
         if (activate)
         {
            bool isPrefaceFile = System.IO.File.Exists(file);
            if (isPrefaceFile)
            {
               // The file path is turned into a URI for the browser to navigate to.
               Uri url = new Uri(file);
               InstallData.RowDefinitions[2].Height = new GridLength(1.0, GridUnitType.Auto);
               InstallData.RowDefinitions[3].Height = new GridLength(1.0, GridUnitType.Star);
               InstallWebBrowser.Navigate(url);
            }
            InstallCompanyRepresentation.Visibility = Visibility.Visible;
         }
         else
         {
            InstallCompanyRepresentation.Visibility = Visibility.Hidden;
            InstallData.RowDefinitions[2].Height = new GridLength(1.0, GridUnitType.Star);
            InstallData.RowDefinitions[3].Height = new GridLength(1.0, GridUnitType.Auto);
         }
      }

      /// <summary>
      /// Shows or hides the UI and help language selectors together.
      /// </summary>
      public void LanguageSelectionComboIsVisible(bool isVisible)
      {
         if (isVisible)
         {
            InstallExpanderUiLanguageData.Visibility = Visibility.Visible;
            InstallExpanderHelpLanguageData.Visibility = Visibility.Visible;
         }
         else
         {
            InstallExpanderUiLanguageData.Visibility = Visibility.Hidden;
            InstallExpanderHelpLanguageData.Visibility = Visibility.Hidden;
         }
      }
   }
}
