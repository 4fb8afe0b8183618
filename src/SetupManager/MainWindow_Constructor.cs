using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.IO.Packaging;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Forms;
using WF = System.Windows.Forms;
using System.Security.Principal;
using System.Diagnostics.Eventing.Reader;
using System.ComponentModel;

namespace Quadato.SetupManager
{
  public partial class MainWindow : System.Windows.Window
  {
    private List<PageButtonControl> m_PageButtonControl = new List<PageButtonControl>();

    private LogSettings m_LogSettings = new LogSettings();
    public ComboBoxData m_TargetSystems = new ComboBoxData();    
    public ComboBoxData m_Packages = new ComboBoxData();
    public ComboBoxData m_Versions = new ComboBoxData();
    private LanguageInfoList m_UiLanguagesList = new LanguageInfoList();
    private LanguageInfoList m_HelpLanguagesList = new LanguageInfoList();
    private LanguageInfoList m_HelpPackageLanguageList = new LanguageInfoList();
    private DataInfoList m_DataInfoList = new DataInfoList();
    public ComboBoxData m_LanguageUi = new ComboBoxData();
    public ComboBoxData m_LanguageHelp = new ComboBoxData();
    private ProgressInfo m_ProgressInfo = new ProgressInfo();
    private String m_CompanyRepresentationFile = null;
    DispatcherTimer m_ProgressTimer = new DispatcherTimer();
    ProgressInfo m_ProgressInfoInstall = new ProgressInfo();
    private int m_ProgressBaseStep = 4; // ExtractPArguments (0)
                                        // ExtractDlls (1)
                                        // SetupPackages (2)
                                        // UpdateReg (3)
    private int m_ProgressStepsPerPackage = 30; 
    private int m_ProgressPackageIndex = 0;
    private int m_InstallMode = 0;
    private bool m_InstallEnd = false;
    private bool m_OutOfDiskSpace = false;
    private int m_FinalMessageId = 0;
    private string m_OSName = "Unknown";
    private string m_setupDlgInfoXml = "";
    private string m_setupRootPath = "";
    private XDocument m_xmlApplicationData = null;
    private bool m_isAllowedToCloseOnCancel_Remove = true; 
    private bool m_isAllowedToCloseOnCancel_Install = true;
    private bool m_gridProgressButtonCancel_Do = false; 
    private ProductInfoList m_ProductInfoList = new ProductInfoList();    
    private ProductInfo m_SelectedProductInfo = null;
    private ProductInfo m_LicenseProductInfo = null;
    private ProductProperties m_SelectedProductProperties = new ProductProperties();

    private List<int> m_DlgPageIdxList = new List<int>();

    private string m_ApplicationToRemove = "";
    private string m_ApplicationToModify = "";
    private string m_ApplicationTarget = "";
    private string m_SystemLanguageId = CultureInfo.CurrentUICulture.LCID.ToString();
    private string m_SystemLanguageName = CultureInfo.CurrentUICulture.Name;
    private bool m_SystemRootLocked = false;
    private bool m_CompanyCodeLocked = false;
    private bool m_MeasurementLocked = false;
    private bool m_LicensePackageSelected = false;
    private RegistryKey m_RegistryLMKey32 = null;
    private RegistryKey m_RegistryLMKey64 = null;
    private RegistryKey m_RegistryLMKeyDefault = null;
    private RegistryKey m_RegistryCRKey32 = null;
    private RegistryKey m_RegistryCRKey64 = null;
    private RegistryKey m_RegistryCRKeyDefault = null;
    private bool m_ACEOLE32Installed = false;
    private bool m_ACEOLE64Installed = false;

    private bool m_AddDialogUserExperience = false;
    private bool m_ParticipateUserExperience = true;

    #region CONSTRUCTOR
    public MainWindow()
    {
      InitializeComponent();

      m_SelectedProductInfo = new ProductInfo();
      m_LicenseProductInfo = new ProductInfo();

      // LogFileGetConfig
      m_LogSettings.Initialize(m_RegQuadatoRoot, m_LogMode, LogSettings.LogFileFlags.None);

      // cmd 1:  Setup         <enter>
      // cmd 2:  Setup /r:1.20 <enter>
      // cmd 3:  Setup /r:1.21 <enter>
      // cmd 4:  Setup /t:Win32  /r:2.7
      // cmd 5:  Setup /t:x64    /r:2.7
      // cmd 6:  Setup /t:x64    /r:2.7 /remove {2C1FC515-0D5B-4C99-AB01-44B364CA4350}
      // cmd 7:  Setup /t:x64    /r:2.7 /modify {2C1FC515-0D5B-4C99-AB01-44B364CA4350}
      // cmd 8:  Setup /rv "2.7
      string[] args = System.Environment.GetCommandLineArgs();
      // GetCommandLineArgs puts the executable path at index 0, so args[5] is the fifth argument
      // typed after the program name.
      if (args.Length >= 6)
      {
        // The /remove and /modify branches below read args[5] into this field again.
        m_ApplicationTarget = args[5];              // set by cmd 4-7
      }

      /*
       * The working path is the path of the application by default and this main program will create the logfile.
       * But we are running this program directly from windows installer which might set a different workingpath.
       * In this case it is mandatory to place the logfile to the same place where this application resides.
       */
      // Determining the path of the current executed assembly
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      // Location is the full file path including the file name. The folder is taken from it
      // below.
      string assemblyLocation = executingAssembly.Location;

      // Converting the path of the assembly to its directory
      FileInfo assemblyFileInfo   = new FileInfo(assemblyLocation);
      DirectoryInfo assemblyDir   = assemblyFileInfo.Directory;

      // Constructing the real path
      m_setupDlgInfoXml          = assemblyDir.FullName + "\\setup.xml";
      // The setup root is the folder above the one holding the executable.
      if (assemblyDir.Parent.FullName != null) m_setupRootPath = assemblyDir.Parent.FullName;

      // Set target systems based on the existing subdirectories
      if (ExistsSubdir4TargetSystem("Win32")) m_TargetSystems.Add("Win32");

      /*
       * Get Registry for the bitness of the OS. Store
       * the registry views in member variables to be
       * accessible within the programm.
       */

      if (System.Environment.Is64BitOperatingSystem)
      {
        if (ExistsSubdir4TargetSystem("x64"))
        {
          m_TargetSystems.Add("x64");
          // When both subfolders exist on a 64-bit system, x64 is preselected.
          m_TargetSystems.Selected = m_TargetSystems.ValueList.IndexOf("x64");
        }
        else
        {
          m_TargetSystems.Selected = m_TargetSystems.ValueList.IndexOf("Win32");
        }

        // The explicit 32- and 64-bit views reach both registry halves, whatever bitness this
        // process runs with.
        m_RegistryLMKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        m_RegistryLMKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        m_RegistryCRKey32 = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);
        m_RegistryCRKey64 = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64);

      }
      else
      {
        // Nowhere there on 32 bit system
        m_TargetSystems.Selected = m_TargetSystems.ValueList.IndexOf("Win32");

        // A 32-bit system has a single registry view, so the 64-bit keys stay null here and any
        // code using them must expect null.
        m_RegistryCRKey32 = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);
        m_RegistryLMKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      }

      // Update dynamic data by registry search with default View
      m_RegistryLMKeyDefault = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      m_RegistryCRKeyDefault = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default);

      m_LogSettings.LogFileGetConfig();      
      m_OSName = GetOSName();  
      m_SystemLanguageId = UpdateLanguageId(m_SystemLanguageId);

      // Set the image logos
      SetApplicationLogos();

      // create/open/append the logfile
      m_LogSettings.LogFileOpen();
      m_LogSettings.LogFileWriteLine("[++++++++++]");
      // DateTime.Now.ToString uses the current culture, so the logged time format differs between
      // machines.
      m_LogSettings.LogFileWriteLine("[Initialize] " + "Time: " + DateTime.Now.ToString());
      m_LogSettings.LogFileWriteLine("[Initialize] " + "Operating system: " + m_OSName);
      m_LogSettings.LogFileFlush();

      // let us save the original settings
      m_LabelForegroundBrush = PageProperties.PropertiesProgramRootDescription.Foreground;
      m_TextBoxForegroundBrush = PageProperties.PropertiesProgramRoot.Foreground;

      m_SelectedProductInfo.IsTrial = false;

      // Set up page controls
      m_PageButtonControl.Add(new PageButtonControl(1, false)); // SelectPackage
      m_PageButtonControl.Add(new PageButtonControl(3, false)); // LicenseAgreement
      m_PageButtonControl.Add(new PageButtonControl(PageButtonControl.PageProperties, false)); // Properties
      m_PageButtonControl.Add(new PageButtonControl(5, false)); // Install
      m_PageButtonControl.Add(new PageButtonControl(6, false)); // Remove
      m_PageButtonControl.Add(new PageButtonControl(2, false)); // SelectVersion
      m_PageButtonControl.Add(new PageButtonControl(7, false)); // UserExperience

      // Set up the data bindings to be transparent for all levels
      PageSelectPackage.SelectPackageLogging.DataContext = m_LogSettings;
      PageSelectPackage.SelectPackageTarget.DataContext = m_TargetSystems;
      PageSelectPackage.SelectPackagePackage.DataContext = m_Packages;
      PageSelectPackage.SelectPackageTrialEdu.DataContext = m_SelectedProductInfo;

      PageSelectVersion.SelectVersionVersion.DataContext = m_Versions;

      PageProperties.PropertiesData.DataContext = m_SelectedProductProperties;

      PageInstall.InstallExpanderFeaturesData.DataContext = m_SelectedProductProperties;
      PageInstall.InstallExpanderDataListView.ItemsSource = m_ProductInfoList; 
      PageInstall.InstallExpanderFeaturesUiLanguagesListView.ItemsSource = m_UiLanguagesList;
      PageInstall.InstallExpanderFeaturesHelpLanguagesListView.ItemsSource = m_HelpLanguagesList;
      PageInstall.InstallExpanderFeaturesDataTypesListView.ItemsSource = m_DataInfoList;    

      PageInstall.InstallProgress.DataContext = m_ProgressInfoInstall;

      PageInstall.InstallUiLanguage.DataContext = m_LanguageUi;
      PageInstall.InstallHelpLanguage.DataContext = m_LanguageHelp;

      PageRemove.RemoveExpanderDataListView.ItemsSource = m_ProductInfoList;
      PageRemove.RemoveProgressBar.DataContext = m_ProgressInfoInstall;

      // These indexes are positions in m_PageButtonControl, not the page numbers passed to the
      // PageButtonControl constructors, so reordering the Add calls above rebinds every page.
      PageSelectPackage.SelectPackageGrid.DataContext = m_PageButtonControl[0];
      PageLicenseAgreement.LicenseAgreementGrid.DataContext = m_PageButtonControl[1];
      PageProperties.PropertiesGrid.DataContext = m_PageButtonControl[2];
      PageInstall.InstallGrid.DataContext = m_PageButtonControl[3];
      PageRemove.RemoveGrid.DataContext = m_PageButtonControl[4];
      PageSelectVersion.SelectVersionGrid.DataContext = m_PageButtonControl[5];
      PageUserExperience.UserExperienceGrid.DataContext = m_PageButtonControl[6];

      PageProperties.ButtonLastVersion.DataContext = m_SelectedProductProperties;

      // Assume addonpath is to hide
      m_LogSettings.AddonPath = false;
      UnselectAddonPath();

      /*
       * Do the necessary steps regarding the main starting mode for this setup assistent.
       * Either start with default mode without any args or
       * start by calling with requested version:
       *    Setup /rv 
       * or call directly (from within Windows Control Panel) by requesting the removal
       * or modification of a certain product:
       *    Setup /remove
       *    Setup /modify
       */
      // The joined text includes the executable path and ends with a trailing space.
      String argumentLine = "";
      foreach (var arg in args)
      {
        argumentLine += arg;
        argumentLine +=  " ";
      }
      m_LogSettings.LogFileWriteLine("[Initialize] " + "Arguments: " + argumentLine);
      m_LogSettings.LogFileWriteLine("[Initialize] " + "DisplayLanguage: Id=" + m_SystemLanguageId);
      m_LogSettings.LogFileFlush();

      // User activated setup.exe
      if (args.Length == 1)
      {
        int iStat = 0;

        /*
         * We always try to start with "Select package" dialog.
         */

        PageSelectPackage.SelectTargetIsVisible(false);
        // Index 3 holds the Install page controls, and Modify has no meaning for a fresh install.
        m_PageButtonControl[3].ButtonModify.IsVisible = false; // Set at least for 'Install'...

        // 0 lists the packages, -2 falls back to choosing an installed version to remove, and any
        // other value reports setup.xml as corrupt.
        iStat = SetApplicationSelectionComboBox();

        if (iStat == 0)
        {
          int count = m_TargetSystems.ValueList.Count;
          // At most Win32 and x64 are added, so the target selector appears only when both
          // subfolders exist.
          if (count > 1)
          {
            PageSelectPackage.SelectTargetIsVisible(true);
          }

          // Mode values on the paths shown here are 1 install, 2 modify, 3 remove and 5 remove by
          // version.
          m_InstallMode = 1; // Install mode
          // Values index m_PageButtonControl, and their order is the order that Back and Next walk
          // through the pages.
          m_DlgPageIdxList.Add(0); // 0: SelectPackage
          m_DlgPageIdxList.Add(1); // 1: LicenseAgreement
          m_DlgPageIdxList.Add(2); // 2: Properties
          // UserExperience is placed just before Install, and only when the flag is set.
          if (m_AddDialogUserExperience)
          { 
            m_DlgPageIdxList.Add(6); // 6: UserExperience
          }
          m_DlgPageIdxList.Add(3); // 3: Install
          // No expanders shown at the outset
          PageInstall.ActivateExpanderData(false); 
          PageInstall.ActivateExpanderFeatures(false);

          m_DlgPageCurrentIdx = 0; // 0: SelectPackage
        }
        else if (iStat == -2)
        {
          // No Quadato package installed

          if (SetVersionSelectionComboBox())
          {

            // Set mode to remove
            m_InstallMode = 5;

            // The version page comes first, so position 0 opens SelectVersion and Remove is the
            // last page.
            m_DlgPageIdxList.Add(5); // 5: Version
            m_DlgPageIdxList.Add(4); // 4: Remove
            m_DlgPageCurrentIdx = 0; // 0: SelectVersion

            // Avoid the change event handler to be executed
            // As the handler executes the 
            //  Call to:
            //    NewPackageOrVersion();
            // will trigger the PropertiesUpdate method -
            // we avoid that by deleting the DataContext.

            PageProperties.PropertiesData.DataContext = null;
            PageSelectPackage.SelectPackageLogging.DataContext = null;
            PageSelectPackage.SelectPackageTarget.DataContext = null;
            PageSelectPackage.SelectPackagePackage.DataContext = null;
            PageSelectPackage.SelectPackageTrialEdu.DataContext = null;

            m_PageButtonControl[4].ButtonFinish.IsVisible = false;
            m_PageButtonControl[4].ButtonRemove.IsVisible = true;
            PageRemove.ActivateExpanderData(true); 
            PageRemove.ActivateCompanyRepresentation(null);
            PageRemove.RebootIsVisible(false);
          }
          else
          {
            // Disable the page button to prevent the selection of further pages 
            m_PageButtonControl[0].ButtonNext.IsVisible = false;
            PageSelectPackage.SetMessages("FileNotFound", m_setupDlgInfoXml);
          }
        }
        else
        {
          // iState returns -1
          PageSelectPackage.SetMessages("FileCorrupt", m_setupDlgInfoXml);
          m_PageButtonControl[0].ButtonNext.IsVisible = false;
        }
      }
      else if (args[1].CompareTo("/rv") == 0)
      {
        // Set mode to remove by version
        m_InstallMode = 5;

        // The versions combo = SelectVersion in this case holds just the single version
        // specified in the args due to this "requested version" mode...
        PageSelectVersion.SelectVersionVersion.DataContext = null;
        m_Versions.Add(args[2]);
        m_Versions.Selected = 0;
        NewVersion();
        m_DlgPageIdxList.Add(4);        // 4: Remove

        m_DlgPageCurrentIdx = 0;        // 0: Remove

        // Avoid the change event handler to be executed
        // As the handler executes the 
        //  Call to:
        //    NewPackageOrVersion();
        // will trigger the PropertiesUpdate method -
        // we avoid that by deleting the DataContext.

        PageProperties.PropertiesData.DataContext = null;
        PageSelectPackage.SelectPackageLogging.DataContext = null;
        PageSelectPackage.SelectPackageTarget.DataContext = null;
        PageSelectPackage.SelectPackagePackage.DataContext = null;
        PageSelectPackage.SelectPackageTrialEdu.DataContext = null;

        m_PageButtonControl[4].ButtonFinish.IsVisible = false;
        m_PageButtonControl[4].ButtonRemove.IsVisible = true;
        PageRemove.ActivateExpanderData(true);
        PageRemove.ActivateCompanyRepresentation(null);
        PageRemove.RebootIsVisible(false);
      }
      // Called by registration in Windows Control Panel
      // 1    2       3      4   5
      // /t   target  rv     v   /remove, {guid}
      // 1    2       3      /modify, {guid}
      else if (args[1].CompareTo("/remove") == 0)
      {
        // Set mode to remove
        m_InstallMode = 3;
      
        m_DlgPageIdxList.Add(4);        // 4: Remove
        m_DlgPageCurrentIdx = 0;        // 0: Remove

        m_ApplicationToRemove = args[3];
        m_ApplicationTarget   = args[5];

        /* 
         * SetProductInfoList (Standard Remove Process) will return false if there are other
         * parts present that depend on the product to be removed.
         * We must stop here, because if they are removed as well, a problem would occur. So the 
         * users has to remove the other parts first.
         */
        if (!SetProductInfoList(m_ApplicationToRemove, true))
        {
          // SetProductInfoList refused the removal, so the Remove button is swapped for Finish.
          m_PageButtonControl[4].ButtonFinish.IsVisible = true;
          m_PageButtonControl[4].ButtonRemove.IsVisible = false;
        }
        else
        {
          // Avoid the change event handler to be executed
          // As the handler executes the 
          //  Call to:
          //    NewPackageOrVersion();
          // will trigger the PropertiesUpdate method -
          // we avoid that by deleting the DataContext.

          PageProperties.PropertiesData.DataContext = null;
          PageSelectPackage.SelectPackageLogging.DataContext = null;
          PageSelectPackage.SelectPackageTarget.DataContext = null;
          PageSelectPackage.SelectPackagePackage.DataContext = null;
          PageSelectPackage.SelectPackageTrialEdu.DataContext = null;

          m_PageButtonControl[4].ButtonFinish.IsVisible = false;
          m_PageButtonControl[4].ButtonRemove.IsVisible = true;
          PageRemove.ActivateExpanderData(true);
          PageRemove.ActivateCompanyRepresentation(null);
          PageRemove.RebootIsVisible(false);
        }
      }
      else if (args[1].CompareTo("/modify") == 0)
      {
        // Set mode to modify
        m_InstallMode = 2;
        
        m_DlgPageIdxList.Add(3); // 3: Modify
        m_DlgPageCurrentIdx = 0; // 0: Modify

        m_ApplicationToModify = args[3];
        m_ApplicationTarget   = args[5];

        if (!SetApplicationDataReg())
        {
          // Without registry data for the product, the page shows Install instead of Modify.
          m_PageButtonControl[3].ButtonInstall.IsVisible  = true;
          m_PageButtonControl[3].ButtonModify.IsVisible   = false;
        }
        else
        {
          m_PageButtonControl[3].ButtonFinish.IsVisible   = false;
          m_PageButtonControl[3].ButtonInstall.IsVisible  = false;
          m_PageButtonControl[3].ButtonModify.IsVisible   = true;

          /*
           * Show data and features previously selected for the installed 
           * badge of Quadato by updating the Listview with the relevant
           * install features.
           */

          // Avoid the change event handler to be executed
          // As the handler executes the 
          //  Call to:
          //    NewPackageOrVersion();
          // will trigger the PropertiesUpdate method -
          // we avoid that by deleting the DataContext.

          PageProperties.PropertiesData.DataContext = null;
          PageSelectPackage.SelectPackageLogging.DataContext = null;
          PageSelectPackage.SelectPackageTarget.DataContext = null;
          PageSelectPackage.SelectPackagePackage.DataContext = null;
          PageSelectPackage.SelectPackageTrialEdu.DataContext = null;

          PageInstall.ActivateCompanyRepresentation(null);
          // Relies on SetApplicationDataReg having put at least one entry into m_ProductInfoList,
          // because index 0 must exist.
          PageInstall.SetInfo("Modify", m_ProductInfoList[0].ProductName);

          // Captures the languages and data types as read for the installed product, before the
          // user can change any check box.
          m_UiLanguagesModify = GetLanguageStringFromList(m_UiLanguagesList);
          m_HelpLanguagesModify = GetLanguageStringFromList(m_HelpLanguagesList);
          m_DataInfoModify = GetFeatureStringFromList(m_DataInfoList);

          PageInstall.ActivateExpanderData(true); 
          PageInstall.ActivateExpanderFeatures(true);
          PageInstall.ExpandExpanderFeatures(true);

          // User is not supposed to be able to change the UI lang
          PageInstall.LanguageSelectionComboIsVisible(false);
        }
      }

      /*
       * We must be careful as we want to use those indices and values in the remaining
       * within the constructor - 
       * For instance indices are building the controls of the dialogs to present:
       */

      if (m_DlgPageIdxList.Count <= 0)
      { 
        // Reached for an unknown first argument, or when the start without arguments ended in an
        // error, because those paths add no page. SelectPackage is then the only page.
        m_DlgPageIdxList.Add(0);
        m_DlgPageCurrentIdx = 0;
      }

      // m_DlgPageCurrentIdx is a position in m_DlgPageIdxList, and the values in that list are
      // indexes into m_PageButtonControl.
      m_PageButtonControl[m_DlgPageIdxList[m_DlgPageCurrentIdx]].Page.IsVisible = true;
      // This runs after the fallback above, so when only one page is listed, both Back and Next
      // are hidden on it.
      m_PageButtonControl[m_DlgPageIdxList[0]].ButtonBack.IsVisible = false;
      m_PageButtonControl[m_DlgPageIdxList[m_DlgPageIdxList.Count - 1]].ButtonNext.IsVisible = false;

      // Initialization of progress information
      m_ProgressInfo.Reset();
      m_ProgressInfoInstall.Reset();
      
      // Init help
      InitHelp();
    }

    #endregion

    #region PRIVATE_METHODS
    // Image path name handling
    private String GetImagePathname(String name)
    {
      // Returns null for a null or empty name, or when Pictures holds no such file. Otherwise it
      // returns the path of the temp copy.
      if(name != null)
      {
        if (name.Length > 0)
        {
          // The source image is located in the installation folder structure
          String imageSrc = AppDomain.CurrentDomain.BaseDirectory + "Pictures\\" + name;

          // The destination image file is copied to the temp folder it must be
          // permanently copied from the file as the logo's are presented within
          // the running program.
          String imageDst = System.IO.Path.GetTempPath() + name;

          // The temp copy keeps the bare file name, so each call overwrites a copy of the same
          // name left by an earlier call.
          if (File.Exists(imageSrc))
          {
            // A failed copy is only logged, and the temp path is still returned.
            try
            {
              // Copies the wanted image overwriting an existing one
              File.Copy(imageSrc, imageDst, true);
            }
            catch (Exception e)
            {
              m_LogSettings.LogFileWriteLine("[GetImagePathname] " + "Exception: " + e);
            }

            return imageDst;
          }
        }
      }

      return null;
    }

    // Determine Directory to use for Manufacturer/Partner files
    private String GetProductLogoPathname(String name)
    {

      // 1.) check by id
      String file = GetImagePathname(name);
      // Falls back to the default image. Returns null only when neither the named file nor the
      // default file exists in Pictures.
      if (file != null) return file;

      // 2.) check default
      file = GetImagePathname("QUADATO-Dachmarke.png");
      if (file != null) return file;

      return null;
    }

    /// <summary>
    /// Same lookup as for the product logo, with the company logo as default. Returns null only
    /// when both files are missing.
    /// </summary>
    private String GetCompanyLogoPathname(String name)
    {

      // 1.) check by id
      String file = GetImagePathname(name);
      if (file != null) return file;

      // 2.) check default
      file = GetImagePathname("QUADATO-Logo.png");
      if (file != null) return file;

      return null;
    }

    /// <summary>
    /// Same lookup with the background image as default. Returns null only when both files are
    /// missing.
    /// </summary>
    private String GetCompanyLogoBackPathname(String name)
    {
      // 1.) check by id
      String file = GetImagePathname(name);
      if (file != null) return file;

      // 2.) check default
      file = GetImagePathname("Logo-Background.png");
      if (file != null) return file;

      return null;
    }



    /// <summary>
    /// startString keeps the caller's value without the backslash added below, so a cancel or an
    /// exception returns exactly what came in.
    /// </summary>
    private String SelectFolder(String start, String id)
    {
      // save what we have to be on the save side
      String startString = start;

      try
      {
        // This folderBrowserDialog allows the user to enter generally 
        // invalid path by adding the new folder button, as on of them
        // causes errors while concatenating the final string for installation...

        FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
        folderBrowserDialog.Description = GetStringResource(id);

        // A null start throws here, and the catch then returns null unchanged.
        if (!(start.EndsWith("\\"))) { start += "\\"; }

        folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
        folderBrowserDialog.SelectedPath = start;
        folderBrowserDialog.ShowNewFolderButton = true;

        if (folderBrowserDialog.ShowDialog() == WF.DialogResult.OK) 
          startString = folderBrowserDialog.SelectedPath;
      }
      catch (Exception e)
      {
        m_LogSettings.LogFileWriteLine("[selectFolder] " + "Exception(c): " + e);
        m_LogSettings.LogFileFlush();
      }

      return startString;

    }

    /// <summary>
    /// Tries six paths: the language folder before Pictures, most specific name first. For example,
    /// with Company "A", ExternalName "B", language "de-DE" and ext ".png", the first try is
    /// {BaseDir}de-DE\A_B.png and the last is {BaseDir}Pictures\default.png. A null Company or
    /// ExternalName concatenates as empty text. On an exception, the path reached so far is
    /// returned.
    /// </summary>
    private String GetCompanyRepresentation(String ext)
    {
      String fName = null;
      try
      {
        // Files for modify respectively remove or finish dialog

        // 1. {BaseDir}/{Language}/{Company Name}_{External Name}{ext}
        fName = AppDomain.CurrentDomain.BaseDirectory
          + m_SystemLanguageName + "\\"
          + m_SelectedProductInfo.Company
          + "_"
          + m_SelectedProductInfo.ExternalName
          + ext;
        
        if (!File.Exists(fName))
        {
          // 2. {BaseDir}/{Language}/{Company Name}{ext}
          fName = AppDomain.CurrentDomain.BaseDirectory 
            + m_SystemLanguageName + "\\"
            + m_SelectedProductInfo.Company 
            + ext;
          if (!File.Exists(fName))
          {

            // 3. {BaseDir}/{Language}/default{ext}
            fName = AppDomain.CurrentDomain.BaseDirectory 
              + m_SystemLanguageName
              + "\\default" 
              + ext;

            if (!File.Exists(fName))
            {
              // 4. {BaseDir}/Pictures/{Company Name}_{External Name}{ext}
              fName = AppDomain.CurrentDomain.BaseDirectory
                + "Pictures\\"
                + m_SelectedProductInfo.Company
                + "_"
                + m_SelectedProductInfo.ExternalName
                + ext; 

              if (!File.Exists(fName))
              {
                // 5. {BaseDir}/Pictures/{Company Name}{ext}
                fName = AppDomain.CurrentDomain.BaseDirectory + "Pictures\\"
                  + m_SelectedProductInfo.Company
                  + ext;
                // When this file is missing too, the default path is returned whether or not that
                // file exists.
                if (!File.Exists(fName))
                {
                  // 6. {BaseDir}/Pictures/default{ext}
                  fName = AppDomain.CurrentDomain.BaseDirectory + "Pictures\\"
                    + "default"
                    + ext;
                }
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        m_LogSettings.LogFileWriteLine("[GetCompanyRepresentation] " + "Exception: " + e.ToString());
      }
      return fName;
    }

    /// <summary>
    /// Always returns true. Any exception while setting Enabled is swallowed.
    /// </summary>
    private Boolean EnablePackageListCheckbox(Boolean ena)
    {
      try
      {
        int lc = 0;
        for (lc = m_ProductInfoList.Count - 1; lc >= 0; lc--)
        {
          m_ProductInfoList[lc].Enabled = ena;
        }
      }
      catch
      {

      }
      return true;
    }

    /// <summary>
    /// Acts only once m_gridProgressButtonCancel_Do is set. The return value tells the caller
    /// whether the cancel was completed here.
    /// </summary>
    private Boolean Exec_gridProgressButtonCancel()
    {
      if (m_gridProgressButtonCancel_Do)
      {
        // Show the cancel completed message
        PageInstall.SetInfo("CancelReady", null);

        // Finally set the flag that cancel is now possible and exit
        m_isAllowedToCloseOnCancel_Install = true;
        return true;
      }
      return false;
    }

  #endregion
  }
}
