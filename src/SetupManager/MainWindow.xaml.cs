/*
 * Drives the setup wizard's window by routing the bubbling Checked, Unchecked, SelectionChanged
 * and Click events of the root grid to handlers picked by the source control's name. Choosing a
 * target, package or version reloads the product state that the later pages show. Pages are
 * reached through two levels of index: m_DlgPageCurrentIdx selects an entry of m_DlgPageIdxList,
 * and that entry selects a page in m_PageButtonControl, where slot 0 is the package page, 3 the
 * install page and 4 the remove page. Install, Modify and Remove clear the
 * m_isAllowedToCloseOnCancel flags while they work, so that the cancel buttons ask before doing
 * anything instead of closing. A package has to be selected before installing, because Install,
 * Modify and the cancel prompts read m_SelectedProductInfo and m_ProductInfoList.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO.Compression;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using Quadato.Controls;
using System.Xml.Linq;

namespace Quadato.SetupManager
{
    public partial class MainWindow : Window
    {
    	#region Constants
    	
        /// <summary>
        /// Win32 dialog result codes: 1 is IDOK and 2 is IDCANCEL.
        /// </summary>
        private const int		m_IDOK = 1;
        private const int		m_IDCANCEL = 2;
        private const int		m_LogMode = 0x1000;
        private const int		m_LogAttr = 1;
        private const int		m_MessageFilter = 0x0E00FFFF;
        private const int		m_INST_MessageFilter = 0x0C00FFEF;
        private const int		m_REMO_MessageFilter = 0x0E00FFCF;
        /// <summary>
        /// Holds exactly the characters that Windows forbids in file names.
        /// </summary>
        private const string	m_ErrorCustomerCode_1 = @"/\:*?""<>|";
		private const string	m_QuadatoCompanyName = "Northwind Tools && Systems Ltd.";
		private const string	m_pathUnknown = "=C:\\?";
		/// <summary>
		/// Registry subkey paths, relative to whichever hive key opens them.
		/// </summary>
		private const string	m_RegQuadatoRoot = @"Software\QUADATO\QUADATO W3";
		private const string	m_RegLicenseRoot = @"Software\QUADATO";
		/// <summary>
		/// The standard Windows key under which installed programs register for uninstall.
		/// </summary>
		private const string	m_RegUninstallRoot = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
		
		#endregion

		#region Private Attributes

        /// <summary>
        /// Appears in the FileNotFound message when SetApplicationDataXml fails for the chosen
        /// package.
        /// </summary>
        private string			m_selectedApplicationInfoXml;
        /// <summary>
        /// Taken from the package combo's selected entry in NewPackage.
        /// </summary>
        private string			m_selectedApplicationSubDir;
		private string			m_UiLanguagesModify;
		private string			m_HelpLanguagesModify;
		private string			m_DataInfoModify;
		/// <summary>
		/// Position in m_DlgPageIdxList, not a direct index into m_PageButtonControl; starts on the
		/// first listed page.
		/// </summary>
		private int				m_DlgPageCurrentIdx = 0;
		private Brush			m_TextBoxForegroundBrush;
		private Brush			m_LabelForegroundBrush;

		#endregion

		#region CheckBox checked Event Handler

		/// <summary>
		/// Dispatches on the exact runtime type name of the control that raised the event, so a
		/// control derived from CheckBox would have a different name and fall through. A
		/// RadioButton is recognised and ignored. The name checks are independent ifs, each one
		/// calling its handler on an exact match.
		/// </summary>
		private void RootGrid_Checked(Object sender, RoutedEventArgs e)
		{
			String		originalString = e.OriginalSource.GetType().Name;

			switch (originalString)
			{
				case "RadioButton":
					break;
				case "CheckBox":
					if (((CheckBox)e.OriginalSource).Name.CompareTo("SelectPackageAddonPath") == 0)
					{
						SelectAddonPath();
					}
					if (((CheckBox)e.OriginalSource).Name.CompareTo("InstallUiLanguagesSelectRow") == 0)
					{
						SelectUiLanguage();
					}
					if (((CheckBox)e.OriginalSource).Name.CompareTo("InstallHelpLanguagesSelectRow") == 0)
					{
						SelectHelpLanguage();
					}
					if (((CheckBox)e.OriginalSource).Name.CompareTo("InstallFeaturesSelectRow") == 0)
					{
						SelectFeature();
					}
					break;
			}
		}

		/// <summary>
		/// Reveals the add-on root property row once the add-on path box is ticked.
		/// </summary>
		private void SelectAddonPath()
		{
			m_SelectedProductProperties.AddonRoot.IsVisible = true;
		}

		/// <summary>
		/// Rebuilds m_LanguageUi from the Checked flag of every UI language row, adding each ticked
		/// name and removing each unticked one. It then sets every Application-type product to
		/// checked, so the application entries are selected whenever the language rows change.
		/// </summary>
		private void SelectUiLanguage()
		{
			foreach (LanguageInfo languageInfo in m_UiLanguagesList)
			{
				if (languageInfo.Checked)
					m_LanguageUi.Add(languageInfo.Name);
				else
					m_LanguageUi.Remove(languageInfo.Name);
			}
			foreach (ProductInfo productInfo in m_ProductInfoList)
			{
				if (productInfo.Type == ProductTypes.Application)
					productInfo.Checked = true;
			}
		}

		/// <summary>
		/// Keeps m_LanguageHelp in step with the ticked help language rows, using the same
		/// add/remove pass as the UI languages.
		/// </summary>
		private void SelectHelpLanguage()
		{
			foreach (LanguageInfo languageInfo in m_HelpLanguagesList)
			{
				if (languageInfo.Checked)
					m_LanguageHelp.Add(languageInfo.Name);
				else
					m_LanguageHelp.Remove(languageInfo.Name);
			}
		}

		/// <summary>
		/// Ticks each product whose Type is neither ProductTypes.Application nor the raw value 1.
		/// </summary>
		private void SelectFeature()
		{
			foreach (ProductInfo productInfo in m_ProductInfoList)
			{
				if (productInfo.Type != ProductTypes.Application && productInfo.Type != 1)
					productInfo.Checked = true;
			}
		}

		/// <summary>
		/// Mirror of RootGrid_Checked for the Unchecked event, with the same type-name test and
		/// name dispatch.
		/// </summary>
		private void RootGrid_Unchecked(Object sender, RoutedEventArgs e)
		{
			String		originalString = e.OriginalSource.GetType().Name;

			switch (originalString)
			{
				case "RadioButton":
					break;
				case "CheckBox":
					if (((CheckBox)e.OriginalSource).Name.CompareTo("SelectPackageAddonPath") == 0)
					{
						UnselectAddonPath();
					}
					if (((CheckBox)e.OriginalSource).Name.CompareTo("InstallUiLanguagesSelectRow") == 0)
					{
						UnselectUiLanguage();
					}
					if (((CheckBox)e.OriginalSource).Name.CompareTo("InstallHelpLanguagesSelectRow") == 0)
					{
						UnselectHelpLanguage();
					}
					if (((CheckBox)e.OriginalSource).Name.CompareTo("InstallFeaturesSelectRow") == 0)
					{
						UnselectFeature();
					}
					break;
			}
		}

		/// <summary>
		/// Hides the add-on root property row; NewTarget and NewPackage also call it to reset that
		/// row.
		/// </summary>
		private void UnselectAddonPath()
		{
			m_SelectedProductProperties.AddonRoot.IsVisible = false;
		}

		/// <summary>
		/// Runs the same pass as SelectUiLanguage, so a row that has just been unticked now has
		/// Checked false and is removed from m_LanguageUi.
		/// </summary>
		private void UnselectUiLanguage()
		{
			foreach (LanguageInfo languageInfo in m_UiLanguagesList)
			{
				if (languageInfo.Checked)
					m_LanguageUi.Add(languageInfo.Name);
				else
					m_LanguageUi.Remove(languageInfo.Name);
			}
			foreach (ProductInfo productInfo in m_ProductInfoList)
			{
				if (productInfo.Type == ProductTypes.Application)
					productInfo.Checked = true;
			}
		}

		/// <summary>
		/// Re-syncs m_LanguageHelp from the current help row flags, removing the row that was
		/// unticked.
		/// </summary>
		private void UnselectHelpLanguage()
		{
			foreach (LanguageInfo languageInfo in m_HelpLanguagesList)
			{
				if (languageInfo.Checked)
					m_LanguageHelp.Add(languageInfo.Name);
				else
					m_LanguageHelp.Remove(languageInfo.Name);
			}
		}

		/// <summary>
		/// Makes the same pass over m_ProductInfoList as SelectFeature.
		/// </summary>
		private void UnselectFeature()
		{
			foreach (ProductInfo productInfo in m_ProductInfoList)
			{
				if (productInfo.Type != ProductTypes.Application && productInfo.Type != 1)
					productInfo.Checked = true;
			}
		}

		#endregion

        #region ComboBox changed Event Handler

        /// <summary>
        /// Routes a combo selection change by the combo's name.
        /// </summary>
        private void RootGrid_SelectionChanged(Object sender, RoutedEventArgs e)
        {
            String		originalString = e.OriginalSource.GetType().Name;

            switch (originalString)
            {
                case "ComboBox":
                    // A negative SelectedIndex means the combo has no selection, as happens while
                    // its items are being reset, so no handler runs.
                    if (((ComboBox)e.OriginalSource).SelectedIndex < 0) break;
                    if (((ComboBox)e.OriginalSource).Name.CompareTo("SelectPackageTarget") == 0)
                    {
                        NewTarget();
                    }
                    if (((ComboBox)e.OriginalSource).Name.CompareTo("SelectPackagePackage") == 0)
                    {
                        NewPackage();
                    }
                    if (((ComboBox)e.OriginalSource).Name.CompareTo("SelectVersionVersion") == 0)
                    {
                        NewVersion();
                    }
					if (((ComboBox)e.OriginalSource).Name.CompareTo("InstallUiLanguage") == 0)
					{
						NewUiLanguage();
					}
					if (((ComboBox)e.OriginalSource).Name.CompareTo("InstallHelpLanguage") == 0)
					{
						NewHelpLanguage();
					}
                    break;
            }
        }

		/// <summary>
		/// Enables every UI language row, then disables the one whose name equals the language
		/// selected in m_LanguageUi. Example: ValueList ["de","en"] with Selected 1 disables the
		/// "en" row only. With an empty ValueList the rows keep their current Enabled flags.
		/// Selected has to be a valid index into ValueList.
		/// </summary>
		private void NewUiLanguage()
		{
			// Disable new Ui-Language in m_UiLanguagesList
			if (m_LanguageUi.ValueList.Count > 0)
			{
				string	languageName = m_LanguageUi.ValueList[m_LanguageUi.Selected];
				
				foreach (LanguageInfo languageInfo in m_UiLanguagesList)
				{
					languageInfo.Enabled = true;
					
					if (0 == languageName.CompareTo( languageInfo.Name))
						languageInfo.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Same enable/disable pass as NewUiLanguage, applied to the help language rows and
		/// m_LanguageHelp.
		/// </summary>
		private void NewHelpLanguage()
		{
			// Disable new Help-Language in m_HelpLanguagesList
			if (m_LanguageHelp.ValueList.Count > 0)
			{
				string	languageName = m_LanguageHelp.ValueList[m_LanguageHelp.Selected];
				
				foreach (LanguageInfo languageInfo in m_HelpLanguagesList)
				{
					languageInfo.Enabled = true;
					
					if (0 == languageName.CompareTo( languageInfo.Name))
						languageInfo.Enabled = false;
				}
			}
		}

        /// <summary>
        /// On a new target system it clears the add-on log flag and the page messages, then refills
        /// the application combo for that target.
        /// </summary>
        private void NewTarget()
        {
			m_LogSettings.AddonPath = false;
            
            PageSelectPackage.SetMessages(null, null);
            SetApplicationSelectionComboBox();
			// CheckAccessDbEngine returns an empty string when it has nothing to report; any other
			// text is shown as the package page error.
			string	s = CheckAccessDbEngine( m_TargetSystems.ValueList[ m_TargetSystems.Selected]);
			if (s.Length > 0)
			{
				PageSelectPackage.SelectPackageError.Text = s;
				PageSelectPackage.SelectPackageError.Visibility = Visibility.Visible;
			}
			else
				PageSelectPackage.SelectPackageError.Visibility = Visibility.Collapsed;
            UnselectAddonPath();
        }

        /// <summary>
        /// Loads the selected package and sets up the later pages for it. Every step inside the if
        /// needs at least one package entry. UnselectAddonPath and CheckPrerequisites run even when
        /// the list is empty.
        /// </summary>
        private void NewPackage()
        {
			if (m_Packages.ValueList.Count > 0)
			{
				// Logs the ExternalName that m_SelectedProductInfo holds before
				// SetApplicationDataXml runs for the new package.
				m_LogSettings.LogFileWriteLine("[NewPackage] Selection: " + m_SelectedProductInfo.ExternalName);
				m_LogSettings.LogFileFlush();
				
				m_LogSettings.AddonPath = false;
	            m_SystemRootLocked = false;
	            m_LicensePackageSelected = false;
	
	            m_selectedApplicationSubDir = m_Packages.ValueList[m_Packages.Selected];
	            PageInstall.ActivateCompanyRepresentation(null, false);
	
	            // A false result hides Next on the first page and reports the missing info file
	            // instead of setting up the later pages.
	            if (SetApplicationDataXml() == true)
	            {
	                m_CompanyRepresentationFile = GetCompanyRepresentation(".htm");
	                PageProperties.PropertyIsLocked(m_SystemRootLocked, m_CompanyCodeLocked, m_MeasurementLocked);
	                // Resets the install page so that Install, not Finish, is offered for the
	                // newly chosen package.
	                m_PageButtonControl[3].ButtonInstall.IsVisible = true;
	                m_PageButtonControl[3].ButtonFinish.IsVisible = false;
	                PageInstall.ProgressIsVisible(false);
	
	                if (m_LicensePackageSelected == true)
	                {
	                    PageInstall.ActivateExpanderFeatures(false);
	                }
	                else
	                {
	                    // The features expander stays closed when the package has no data entries
	                    // and no UI or help languages. The languages part is shown only when at
	                    // least one language list is non-empty.
	                    if (m_DataInfoList.Count == 0 && m_UiLanguagesList.Count == 0 && 0 == m_HelpLanguagesList.Count)
	                        PageInstall.ActivateExpanderFeatures(false);
	                    else
	                    {
			                if (m_UiLanguagesList.Count == 0 && 0 == m_HelpLanguagesList.Count)
			                	PageInstall.LanguagesIsVisible(false);
			                else
			                	PageInstall.LanguagesIsVisible(true);
	                        PageInstall.ActivateExpanderFeatures(true);
	                    }
	                }
	
	                if (SetDataforInstalledPlatform() == true)
	                {
	                    PageInstall.LanguageSelectionComboIsVisible(false);
	                }

	                // For an already installed product the list view is refreshed, a notice is
	                // shown and the data expander is opened.
	                if (IsApplicationInstalled(m_SelectedProductInfo.ProductCode) == true)
	                {
						UpdateListViewForInstalledApplication();
	                	PageSelectPackage.SetMessages("AllreadyInstalled", m_SelectedProductInfo.ExternalName);
	                    PageInstall.ActivateExpanderData(true);
	                }
	                else
	                {
	                	PageSelectPackage.SetMessages(null, null);
	                    PageInstall.ActivateExpanderData(false);
	                }
	
					// Refreshes the error text for the current target; the error's Visibility is
					// left as it was.
					PageSelectPackage.SelectPackageError.Text = CheckAccessDbEngine( m_TargetSystems.ValueList[ m_TargetSystems.Selected]);
					
	                m_PageButtonControl[0].ButtonNext.IsVisible = true;
	                m_PageButtonControl[0].ButtonNext.IsEnabled = true;
	                
	                // Trial packages get a license request link. Example: RegisterUrl U, key K,
	                // language id 7, host id H and version V concatenate to U?p=K&l=7&h=H&v=V. An
	                // empty host id leaves the url empty, but the request is still activated.
	                if (this.m_SelectedProductInfo.IsTrial == true)
	                {
	                	PageSelectPackage.ProductName = this.m_SelectedProductInfo.ExternalName;
	                	string	licenseHostId = GetLicenseHostId(this.m_setupRootPath, this.m_LicenseProductInfo.Subdir);
	                	string	url = "";
	                	
	                	if (licenseHostId.Length > 0)
	                	{
	                		url = this.m_SelectedProductInfo.RegisterUrl +
	                          "?p=" + this.m_SelectedProductInfo.RegisterKey + 
	                          "&l=" + this.m_SystemLanguageId +
	                          "&h=" + licenseHostId +
	                          "&v=" + this.m_SelectedProductInfo.ProductVersion;
	                	}
	                	m_LogSettings.LogFileWriteLine("[GetLicenseKey] Url: " + url);
	                	m_LogSettings.LogFileFlush();
	                	
	                	PageSelectPackage.ActivateLicenseRequest( url, true);
	                }
	            }
	            else
	            {
	                m_PageButtonControl[0].ButtonNext.IsVisible = false;
	                PageSelectPackage.SetMessages("FileNotFound", m_selectedApplicationInfoXml);
	            }
				m_LogSettings.LogFileFlush();
			}
			
			UnselectAddonPath();
            CheckPrerequisites();
		}

		/// <summary>
		/// Resolves the product codes for the chosen version from the 32- or 64-bit registry view,
		/// then rebuilds the product list.
		/// </summary>
		private void NewVersion()
		{
	        string	version = m_Versions.ValueList[m_Versions.Selected];
	        
			m_LogSettings.LogFileWriteLine("[SelectVersionFromCombobox] Selection: Version=" + version);

			string productCodes = "";
			
			// Example: "3.2 (Win32)" has its marker at index 4, so the text is cut to "3.2 " and
			// trimmed to "3.2", and the 32-bit key is used. The test is > 0, so an entry that
			// starts with "(Win32)" takes the default branch below.
			if (version.IndexOf("(Win32)") > 0)
			{
				m_LogSettings.LogFileWriteLine("[SelectVersionFromCombobox] Source: RegPath=Win32");
				
				m_ApplicationTarget = "Win32";
				
				version = version.Substring(0, version.IndexOf("(Win32)"));
				
				productCodes = GetVersionUuids( m_RegistryLMKey32, version.Trim());
			}
			else
			{
				// use default
				if (System.Environment.Is64BitOperatingSystem)
	            {
					m_LogSettings.LogFileWriteLine("[SelectVersionFromCombobox] Source: RegPath=x64");
					m_ApplicationTarget = "x64";
					
	                productCodes = GetVersionUuids( m_RegistryLMKey64, version);
            	}
	            else
	            {
					m_LogSettings.LogFileWriteLine("[SelectVersionFromCombobox] Source: RegPath=Win32");
					m_ApplicationTarget = "Win32";
					
	                productCodes = GetVersionUuids( m_RegistryLMKey32, version);
	            }	            
			}

			m_LogSettings.LogFileWriteLine("[SelectVersionFromCombobox] Products: ProductCodes=" + productCodes);
	        SetProductInfoList( productCodes, version);
	        m_LogSettings.LogFileFlush();
		}

		#endregion
		
		#region Buttons clicked Event Handler

		/// <summary>
		/// Central click router: the exact type name must be "Button", and each button name maps to
		/// one action.
		/// </summary>
		private void RootGrid_Click(Object sender, RoutedEventArgs e)
		{
			String		originalString = e.OriginalSource.GetType().Name;

			switch (originalString) 
			{
				case "Button":
					if (((Button)e.OriginalSource).Name.CompareTo("ButtonNext") == 0)
					{
						NextPage();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("ButtonBack") == 0)
					{
						PreviousPage();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("ButtonHelp") == 0)
					{
						Help();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("ButtonCancel") == 0)
					{
						Cancel();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("PropertiesProgramRootButton") == 0)
					{
						SelectProgramRoot();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("PropertiesAddonRootButton") == 0)
					{
						SelectAddonRoot();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("PropertiesDataRootButton") == 0)
					{
						SelectDataRoot();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("PropertiesDataRootWorkButton") == 0)
					{
						SelectDataRootWork();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("PropertiesUserSettingsButton") == 0)
					{
						SelectUserSettings();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("PropertiesStationSettingsButton") == 0)
					{
						SelectStationSettings();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("PropertiesCompanySettingsButton") == 0)
					{
						SelectCompanySettings();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("ButtonStandard") == 0)
					{
						Standard();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("ButtonLastVersion") == 0)
					{
						LastVersion();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("ButtonRemove") == 0)
					{
						Remove();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("ButtonInstall") == 0)
					{
						Install();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("ButtonModify") == 0)
					{
						Modify();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("InstallButtonFinish") == 0)
					{
						InstallFinish();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("InstallButtonCancel") == 0)
					{
						InstallCancel();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("RemoveButtonFinish") == 0)
					{
						RemoveFinish();
					}
					if (((Button)e.OriginalSource).Name.CompareTo("RemoveButtonCancel") == 0)
					{
						RemoveCancel();
					}
					break;
			}
		}

		/// <summary>
		/// Runs the installation on page 3, locking Back, Install and the package checkboxes while
		/// it works.
		/// </summary>
		private void Install()
		{
			PageInstall.ProgressIsVisible( true);
			PageInstall.SetMessage( GetStringResource("ID_InstallStarted"));
			PageInstall.ActivateExpanderFeatures(false);
			PageInstall.ActivateCompanyRepresentation( m_CompanyRepresentationFile, true);
			m_isAllowedToCloseOnCancel_Install = false;
			m_PageButtonControl[3].ButtonInstall.IsEnabled = false;
			m_PageButtonControl[3].ButtonBack.IsEnabled = false;
			EnablePackageListCheckbox( false);

			PageInstall.SetMessage( null);
			
			PageInstall.SetInfo( "Installing", m_SelectedProductInfo.ProductName);

			// CheckDiskSpace returns an empty string when there is enough space. A ';' in its
			// result selects the ID_ErrorDiskSpaceM format instead of ID_ErrorDiskSpace.
			string	checkMessage = CheckDiskSpace();
			
			if (checkMessage.Length > 0)
			{
				string format = "";
				if (checkMessage.Contains(';')) format = GetStringResource("ID_ErrorDiskSpaceM"); else format = GetStringResource("ID_ErrorDiskSpace");
				PageInstall.SetMessage( String.Format(format, checkMessage));
			}
			else
			{
				if ( IsInstallApplicationComponentsAllowed() == true)
				{
					if ( InstallApplicationComponents() == true)
					{
						// When m_FinalMessageId is 1, disk space is checked again to choose the
						// info text and the progress display is reset. Any other value shows the
						// success texts.
						if (m_FinalMessageId == 1)
						{
                            checkMessage = CheckDiskSpace();
                            
                            if (checkMessage.Length > 0)
                            {
                                if (checkMessage.IndexOf(';') >= 0)
                                    PageInstall.SetInfo("OutOfDiskSpaceM", checkMessage);
                                else
                                    PageInstall.SetInfo("OutOfDiskSpace", checkMessage);
                            }
							m_ProgressInfo.Reset();
						}
						else
						{
							PageInstall.SetInfo( "InstallReady", m_SelectedProductInfo.ProductName);
							PageInstall.SetMessage( GetStringResource("ID_InstallFinished"));
						}
					}
					
					// Once the install has been allowed and run, the page switches to Finish
					// whatever InstallApplicationComponents returned. The return skips the unlock
					// steps below.
					m_PageButtonControl[3].ButtonInstall.IsVisible = false;
					m_PageButtonControl[3].ButtonBack.IsVisible = false;
					m_PageButtonControl[3].ButtonCancel.IsVisible = false;
					m_PageButtonControl[3].ButtonFinish.IsVisible = true;

					return;
				}
				else
				{
					PageInstall.SetMessage( GetInstallApplicationComponentsErrorString());
				}
			}
			
			// Reached only after a disk space failure or a refused install; it unlocks the page so
			// the user can adjust and retry.
			EnablePackageListCheckbox( true);
			m_PageButtonControl[3].ButtonInstall.IsEnabled = true;
			m_isAllowedToCloseOnCancel_Install = true;
			m_PageButtonControl[3].ButtonBack.IsEnabled = true;
			m_PageButtonControl[3].ButtonInstall.IsVisible = true;
			m_PageButtonControl[3].ButtonFinish.IsVisible = false;
		}

		/// <summary>
		/// Modifies the installed product. It reads m_ProductInfoList[0], so the list must not be
		/// empty.
		/// </summary>
		private void Modify()
		{
			PageInstall.ProgressIsVisible( true);
			PageInstall.SetMessage( GetStringResource("ID_ModifyStarted"));
			// The representation is cleared first and then reloaded from
			// m_CompanyRepresentationFile.
			PageInstall.ActivateCompanyRepresentation( null, false);
			PageInstall.ActivateExpanderFeatures(false);
			PageInstall.ActivateCompanyRepresentation( m_CompanyRepresentationFile, true);
			m_isAllowedToCloseOnCancel_Install = false;
			m_PageButtonControl[3].ButtonModify.IsEnabled = false;
			EnablePackageListCheckbox( false);

	        PageInstall.SetInfo( "Modifying", m_ProductInfoList[0].ProductName);

			if ( ModifyApplicationComponents())
			{
		        PageInstall.SetInfo( "ModifyReady", m_ProductInfoList[0].ProductName);
				PageInstall.SetMessage( GetStringResource("ID_ModifyFinished"));
			}
			
			// Finish replaces Modify and Cancel whether or not ModifyApplicationComponents
			// succeeded.
			m_PageButtonControl[3].ButtonModify.IsVisible = false;
			m_PageButtonControl[3].ButtonCancel.IsVisible = false;
			m_PageButtonControl[3].ButtonFinish.IsVisible = true;
		}

		/// <summary>
		/// Removes the product on page 4. A refused removal re-enables Back, Remove,
		/// cancel-to-close and the checkboxes.
		/// </summary>
		private void Remove()
		{
			PageRemove.RemoveProgress.Visibility = Visibility.Visible;
			PageRemove.RemoveMessage.Text = GetStringResource("ID_RemoveStarted");
			m_PageButtonControl[4].ButtonBack.IsEnabled = false;
			m_PageButtonControl[4].ButtonRemove.IsEnabled = false;
			m_isAllowedToCloseOnCancel_Remove = false;
			EnablePackageListCheckbox( false);
			
			if (IsRemoveApplicationComponentsAllowed() == true)
			{
				PageRemove.RemoveInfo.Visibility = Visibility.Collapsed;
	            PageRemove.RemoveInfoReady.Visibility = Visibility.Collapsed;

                // use first application info in Leaf-list for info text
                string  info = PageRemove.RemoveInfoRemoving.Text;
                 // The label's current text is the composite format and is overwritten by the
                 // formatted result.
                 info = string.Format(info, m_ProductInfoList[0].ProductName);
                // Copies the first list entry into m_SelectedProductInfo, which RemoveCancel uses
                // for its prompt text.
                m_SelectedProductInfo.Copy(m_ProductInfoList[0]);
                PageRemove.RemoveInfoRemoving.Text = info;
                PageRemove.RemoveInfoRemoving.Visibility = Visibility.Visible;
                // Install mode 5 hides Cancel for the duration of the removal.
                if (m_InstallMode == 5) m_PageButtonControl[4].ButtonCancel.IsVisible = false;
                RemoveApplicationComponents();
                info = PageRemove.RemoveInfoReady.Text.ToString();
                info = string.Format(info, m_ProductInfoList[0].ProductName);
                PageRemove.RemoveInfoReady.Text = info;
                PageRemove.RemoveInfo.Visibility = Visibility.Collapsed;
                PageRemove.RemoveInfoRemoving.Visibility = Visibility.Collapsed;
                PageRemove.RemoveInfoReady.Visibility = Visibility.Visible;

	            m_PageButtonControl[4].ButtonRemove.IsVisible = false;
	            m_PageButtonControl[4].ButtonBack.IsVisible = false;
	            m_PageButtonControl[4].ButtonCancel.IsVisible = false;
				m_PageButtonControl[4].ButtonFinish.IsVisible = true;
				PageRemove.RemoveMessage.Text = GetStringResource("ID_RemoveFinished");
			}
			else
			{
				PageRemove.RemoveMessage.Text = GetRemoveApplicationComponentsErrorString();
				m_PageButtonControl[4].ButtonBack.IsEnabled = true;
            	m_PageButtonControl[4].ButtonRemove.IsEnabled = true;
				m_isAllowedToCloseOnCancel_Remove = true;
				EnablePackageListCheckbox( true);
			}
		}

        /// <summary>
        /// Moves one entry forward in m_DlgPageIdxList. Example: with list [0,2,3] and
        /// m_DlgPageCurrentIdx 1, page 2 is hidden, the index becomes 2 and page 3 is shown. On the
        /// last entry nothing happens.
        /// </summary>
        private void NextPage()
        {
            if (m_DlgPageCurrentIdx < (m_DlgPageIdxList.Count - 1))
            {
                if (m_PageButtonControl[m_DlgPageIdxList[m_DlgPageCurrentIdx]].PageType == PageButtonControl.PageProperties)
                {
                    m_LogSettings.LogFileWriteLine("[ButtonNext] Page: Properties");
                    m_LogSettings.LogFileFlush();

                    // Leaving the Properties page is blocked while its values fail validation.
                    if (CheckApplicationProperties(m_SelectedProductProperties) == false) return;
                }
                m_PageButtonControl[m_DlgPageIdxList[m_DlgPageCurrentIdx]].Page.IsVisible = false;
                m_DlgPageCurrentIdx += 1;
                m_PageButtonControl[m_DlgPageIdxList[m_DlgPageCurrentIdx]].Page.IsVisible = true;
            }
        }

		/// <summary>
		/// Steps one entry back. On the Properties page it runs the parameterless check but ignores
		/// its outcome, so going back is never blocked.
		/// </summary>
		private void PreviousPage()
		{
			if (m_DlgPageCurrentIdx > 0)
			{
				if (m_PageButtonControl[m_DlgPageIdxList[m_DlgPageCurrentIdx]].PageType == PageButtonControl.PageProperties)
				{
					CheckApplicationProperties();
				}
            	m_PageButtonControl[m_DlgPageIdxList[m_DlgPageCurrentIdx]].Page.IsVisible = false;
				m_DlgPageCurrentIdx -= 1;
            	m_PageButtonControl[m_DlgPageIdxList[m_DlgPageCurrentIdx]].Page.IsVisible = true;
			}
		}

		/// <summary>
		/// Opens SetupHelp.pdf from the setup folder's subfolder named after the UI culture,
		/// falling back to en-us. Example: culture de-DE looks for &lt;setup
		/// dir&gt;\de-DE\SetupHelp.pdf first. Any exception is swallowed, so a failure to open
		/// shows nothing.
		/// </summary>
		private void Help()
		{
			try
			{
				System.Globalization.CultureInfo   ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
				Assembly						   a  = Assembly.GetExecutingAssembly();
				// CodeBase is a file URI, and LocalPath turns it into a file system path.
				Uri								   u  = new Uri(a.CodeBase); 
				string							   p  = u.LocalPath;
				FileInfo						   f  = new FileInfo(p);
				DirectoryInfo					   d  = f.Directory;		// root setup folder
				string							   h  = "SetupHelp.pdf";
				
				f = new FileInfo(d.FullName + @"\" + ci.Name + @"\" + h);
		 		if ( !f.Exists)
		 		{
					f = new FileInfo(d.FullName + @"\en-us\" + h);
		 		}

				if (f.Exists)
				{
					// Process.Start with a document path opens it through the shell's file
					// association.
					Process.Start( f.FullName);
				}
				else
				{
					m_LogSettings.LogFileWriteLine("[Help] File not found: Pathname=" + f.FullName);
					m_LogSettings.LogFileFlush();
				}
			}
			catch
			{
			}
		}

        /// <summary>
        /// Closes right away unless an install is running. In that case it asks with the resource
        /// ID_CancelMsg_&lt;mode&gt;; for example, m_InstallMode 2 gives "ID_CancelMsg_2". Mode 5
        /// fills the placeholder with the product version, other modes with the product name.
        /// </summary>
        private void InstallCancel()
        {
			if (m_isAllowedToCloseOnCancel_Install == true)
			{
				Close();
			}
			else
        	{
	            m_PageButtonControl[3].ButtonCancel.IsEnabled = false;

	            string		mbMessage = GetStringResource("ID_CancelMsg_"+m_InstallMode.ToString()).ToString();
                if (m_InstallMode == 5)
                    mbMessage = string.Format(mbMessage, m_SelectedProductInfo.ProductVersion);
                else
					mbMessage = string.Format(mbMessage, m_SelectedProductInfo.ProductName);

	            MessageBoxResult	mbResult = MessageBox.Show(mbMessage, Title, MessageBoxButton.YesNo);

	            if (mbResult == MessageBoxResult.Yes)
	            {
	            	// Yes sets m_gridProgressButtonCancel_Do and leaves Cancel disabled; No
	            	// re-enables it.
	            	PageInstall.SetInfo( "CancelPrepare", null);
	            	
	                m_gridProgressButtonCancel_Do = true;
	            }
	            else
	            {
	                m_PageButtonControl[3].ButtonCancel.IsEnabled = true;
	            }
        	}
		}
        
		/// <summary>
		/// The wizard-level Cancel closes the window with no confirmation.
		/// </summary>
		private void Cancel()
		{
			Close();
		}

        /// <summary>
        /// Same confirm-or-close logic as InstallCancel, using the page 4 buttons and the remove
        /// page's info text.
        /// </summary>
        private void RemoveCancel()
        {
			if (m_isAllowedToCloseOnCancel_Remove == true)
			{
				Close();
			}
			else
			{
	            m_PageButtonControl[4].ButtonCancel.IsEnabled = false;
	
	            string		mbMessage = GetStringResource("ID_CancelMsg_"+m_InstallMode.ToString()).ToString();
                if (m_InstallMode == 5)
                    mbMessage = string.Format(mbMessage, m_SelectedProductInfo.ProductVersion);
                else
					mbMessage = string.Format(mbMessage, m_SelectedProductInfo.ProductName);

	            MessageBoxResult	mbResult = MessageBox.Show(mbMessage, Title, MessageBoxButton.YesNo);

	            if (mbResult == MessageBoxResult.Yes)
	            {
	            	PageRemove.SetInfo( "CancelPrepare", null);
	            	
	                m_gridProgressButtonCancel_Do = true;
	            }
	            else
	            {
	                m_PageButtonControl[4].ButtonCancel.IsEnabled = true;
	            }
			}
        }

		/// <summary>
		/// Each folder picker opens at the property's current value and stores whatever
		/// SelectFolder returns, using its own resource id for the dialog caption key.
		/// </summary>
		private void SelectProgramRoot()
		{
			m_SelectedProductProperties.SystemRoot.CurrentValue = SelectFolder(
				m_SelectedProductProperties.SystemRoot.CurrentValue.ToString(),
			    "ID_SelFolderPropertiesAppDir");
		}

		private void SelectAddonRoot()
		{
			m_SelectedProductProperties.AddonRoot.CurrentValue = SelectFolder(
				m_SelectedProductProperties.AddonRoot.CurrentValue.ToString(),
			    "ID_SelFolderPropertiesAddonDir");
		}

		private void SelectDataRoot()
		{
			m_SelectedProductProperties.DataRoot.CurrentValue = SelectFolder(
				m_SelectedProductProperties.DataRoot.CurrentValue.ToString(),
                "ID_SelFolderPropertiesDataDirOriginal");
		}

		private void SelectDataRootWork()
		{
			m_SelectedProductProperties.DataRootWrk.CurrentValue = SelectFolder(
				m_SelectedProductProperties.DataRootWrk.CurrentValue.ToString(),
                "ID_SelFolderPropertiesDataDirWork");
		}

		private void SelectUserSettings()
		{
			m_SelectedProductProperties.UserSettings.CurrentValue = SelectFolder(
				m_SelectedProductProperties.UserSettings.CurrentValue.ToString(),
                "ID_SelFolderPropertiesUserSettingsDir");
		}

		private void SelectStationSettings()
		{
			m_SelectedProductProperties.StationSettings.CurrentValue = SelectFolder(
				m_SelectedProductProperties.StationSettings.CurrentValue.ToString(),
                "ID_SelFolderPropertiesStationSettingsDir");
		}

		private void SelectCompanySettings()
		{
			m_SelectedProductProperties.CompanySettings.CurrentValue = SelectFolder(
				m_SelectedProductProperties.CompanySettings.CurrentValue.ToString(),
                "ID_SelFolderPropertiesCompanySettingsDir");
		}
		
		/// <summary>
		/// Writes the log configuration, then marks the install as closable before closing.
		/// </summary>
		private void InstallFinish()
		{
			m_LogSettings.LogFileSetConfig();

			m_isAllowedToCloseOnCancel_Install = true;
			Close();
		}

        /// <summary>
        /// Marks the removal as closable before closing the window.
        /// </summary>
        private void RemoveFinish()
        {
            m_isAllowedToCloseOnCancel_Remove = true;
            Close();
        }

		/// <summary>
		/// Resets the properties to their standard values and revalidates them so the page reflects
		/// the result.
		/// </summary>
		private void Standard()
		{
			SetStandardPropertiesToCurrent();
			CheckApplicationProperties( m_SelectedProductProperties);
		}

		/// <summary>
		/// Restores the values from the last installed version, then revalidates.
		/// </summary>
		private void LastVersion()
		{
			SetLastVersionPropertiesToCurrent();
			CheckApplicationProperties( m_SelectedProductProperties);
		}
		
		/// <summary>
		/// Copies LastValue into CurrentValue for all ten product properties, the path properties
		/// as well as the customer code, measurement and online help.
		/// </summary>
		private void SetLastVersionPropertiesToCurrent()
		{
			m_SelectedProductProperties.SystemRoot.CurrentValue = m_SelectedProductProperties.SystemRoot.LastValue;
			m_SelectedProductProperties.AddonRoot.CurrentValue = m_SelectedProductProperties.AddonRoot.LastValue;
			m_SelectedProductProperties.DataRoot.CurrentValue = m_SelectedProductProperties.DataRoot.LastValue;
			m_SelectedProductProperties.DataRootWrk.CurrentValue = m_SelectedProductProperties.DataRootWrk.LastValue;
			m_SelectedProductProperties.CustomerCode.CurrentValue = m_SelectedProductProperties.CustomerCode.LastValue;
			m_SelectedProductProperties.StationSettings.CurrentValue = m_SelectedProductProperties.StationSettings.LastValue;
			m_SelectedProductProperties.CompanySettings.CurrentValue = m_SelectedProductProperties.CompanySettings.LastValue;
			m_SelectedProductProperties.UserSettings.CurrentValue = m_SelectedProductProperties.UserSettings.LastValue;
			m_SelectedProductProperties.Measurement.CurrentValue = m_SelectedProductProperties.Measurement.LastValue;
			m_SelectedProductProperties.OnlineHelp.CurrentValue = m_SelectedProductProperties.OnlineHelp.LastValue;
		}
		#endregion
    }
}
