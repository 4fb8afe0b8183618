/*
 * View-model classes for a WPF setup wizard plus the setup's log handling. ControlAttr carries a
 * visible/enabled pair that bound controls follow through PropertyChanged, and PageButtonControl
 * bundles one such pair for a page and for each wizard button. ProgressInfo and ComboBoxData hold
 * bar and list state for binding. LogSettings reads its flags from a registry key under
 * HKEY_LOCAL_MACHINE, opens a text log under the public folder, points Windows Installer logging
 * at a separate msi.log, and later merges that file into the text log. The calls must run in this
 * order: Initialize, LogFileGetConfig, LogFileOpen, LogSetMsiLogging, and LogAppendMsiLogFile
 * after the install, because later steps use the root key and file paths set by earlier ones.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using MSIInterop;
using Microsoft.Win32;

namespace Quadato.SetupManager
{
    /// <summary>
    /// A visibility and enabled flag pair for one control; both default to true, and each setter
    /// notifies bindings even when the value is unchanged.
    /// </summary>
    public class ControlAttr : INotifyPropertyChanged
    {
        private bool _visible;
        private bool _enabled;

        public ControlAttr(bool v = true, bool e = true) { _visible = v; _enabled = e; }

        public bool IsVisible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public bool IsEnabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Raises the event only when at least one handler is attached, so an unbound instance
            // does nothing here.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    
    /// <summary>
    /// The state of a progress bar, driven by the installer's progress messages. Every property
    /// raises PropertyChanged, so a bound bar follows each change.
    /// </summary>
    public class ProgressInfo : INotifyPropertyChanged
    {
        private double _value;
        private double _maximum;
        private double _step;
        private bool _up;
        private bool _scriptInProgress;
        private bool _enableActionData;

        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// The total number of ticks of the current bar.
        /// </summary>
        public double Maximum
        {
            get { return _maximum; }
            set
            {
                _maximum = value;
                OnPropertyChanged("Maximum");
            }
        }

        /// <summary>
        /// How far each action-data message moves the bar, negative for a backward bar.
        /// </summary>
        public double Step
        {
            get { return _step; }
            set
            {
                _step = value;
                OnPropertyChanged("Step");
            }
        }

        /// <summary>
        /// True for a forward bar counting up from 0, false for a backward bar.
        /// </summary>
        public bool Up
        {
            get { return _up; }
            set
            {
                _up = value;
                OnPropertyChanged("Up");
            }
        }

        public bool ScriptInProgress
        {
            get { return _scriptInProgress; }
            set
            {
                _scriptInProgress = value;
                OnPropertyChanged("ScriptInProgress");
            }
        }

        public bool EnableActionData
        {
            get { return _enableActionData; }
            set
            {
                _enableActionData = value;
                OnPropertyChanged("EnableActionData");
            }
        }

        /// <summary>
        /// An empty forward bar with action-data ticks and script flag off.
        /// </summary>
        public void Reset()
        {
            // Each setter raises its own PropertyChanged, so a reset sends six notifications, one
            // per property.
            Value = 0;
            Maximum = 0;
            Step = 0;
            Up = true;
            ScriptInProgress = false;
            EnableActionData = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The page and button states for one wizard page; the instances are fixed references, so a
    /// view bound to them sees later IsVisible and IsEnabled changes.
    /// </summary>
    public class PageButtonControl
    {
        /// <summary>
        /// The page type of the Properties page, the one NextPage validates before leaving.
        /// </summary>
        public const int PageProperties = 4;

        private int _pageType;
        private ControlAttr _page = null;
        private ControlAttr _btnNext = null;
        private ControlAttr _btnBack = null;
        private ControlAttr _btnCancel = null;
        private ControlAttr _btnRemove = null;
        private ControlAttr _btnFinish = null;
        private ControlAttr _btnLastVersion = null;
        private ControlAttr _btnStandard = null;
        private ControlAttr _btnInstall = null;
        private ControlAttr _btnModify = null;

        /// <summary>
        /// The page starts hidden and every button starts visible and enabled; callers then switch
        /// off what a page type does not use.
        /// </summary>
        public PageButtonControl(int type, bool dlgVisible = false)
        {
            _pageType = type;

            _page = new ControlAttr(false, true);
            _btnNext = new ControlAttr(true, true);
            _btnBack = new ControlAttr(true, true);
            _btnCancel = new ControlAttr(true, true);
            _btnRemove = new ControlAttr(true, true);
            _btnFinish = new ControlAttr(true, true);
            _btnLastVersion = new ControlAttr(true, true);
            _btnStandard = new ControlAttr(true, true);
            _btnInstall = new ControlAttr(true, true);
            _btnModify = new ControlAttr(true, true);
        }

        public ControlAttr Page
        {
            get { return _page; }
            set { _page = value; }
        }
        public ControlAttr ButtonNext
        {
            get { return _btnNext; }
            set { _btnNext = value; }
        }
        public ControlAttr ButtonBack
        {
            get { return _btnBack; }
            set { _btnBack = value; }
        }
        public ControlAttr ButtonCancel
        {
            get { return _btnCancel; }
            set { _btnCancel = value; }
        }
        public ControlAttr ButtonRemove
        {
            get { return _btnRemove; }
            set { _btnRemove = value; }
        }
        public ControlAttr ButtonFinish
        {
            get { return _btnFinish; }
            set { _btnFinish = value; }
        }
        public ControlAttr ButtonLastVersion
        {
            get { return _btnLastVersion; }
            set { _btnLastVersion = value; }
        }
        public ControlAttr ButtonStandard
        {
            get { return _btnStandard; }
            set { _btnStandard = value; }
        }
        public ControlAttr ButtonInstall
        {
            get { return _btnInstall; }
            set { _btnInstall = value; }
        }
        public ControlAttr ButtonModify
        {
            get { return _btnModify; }
            set { _btnModify = value; }
        }

        /// <summary>
        /// Compared against constants such as PageProperties, so 4 marks the Properties page.
        /// </summary>
        public int PageType
        {
            get { return _pageType; }
            set { _pageType = value; }
        }

    }

    /// <summary>
    /// Backing data for a combo box: a list with no duplicate entries plus the selected index.
    /// </summary>
    public class ComboBoxData : INotifyPropertyChanged
    {
        private ObservableCollection<string> _valueList = new ObservableCollection<string>();
        private int _selected = 0;

        /// <summary>
        /// Replacing the list raises no notification; bindings follow changes only through the
        /// ObservableCollection's own events.
        /// </summary>
        public ObservableCollection<string> ValueList
        {
            get
            {
                return _valueList;
            }
            set
            {
                _valueList = value;
            }
        }

        /// <summary>
        /// Setting the index raises no PropertyChanged, so a bound combo box does not pick up a
        /// change made here.
        /// </summary>
        public int Selected
        {
            get {
                return _selected;
            }
            set
            {
                _selected = value;
            }
        }

        /// <summary>
        /// Duplicates are ignored, so the list keeps each string once, in the order first added;
        /// Contains scans the whole list.
        /// </summary>
        public void Add(string e)
        {
            if (!_valueList.Contains(e))
            {
                _valueList.Add(e);
            }
        }

        /// <summary>
        /// Removes only when present, so removing an absent string is a no-op.
        /// </summary>
        public void Remove(string e)
        {
            if (_valueList.Contains(e))
            {
                _valueList.Remove(e);
            }
        }

        public void Clear()
        {
            _valueList.Clear();

            // The index goes back to 0 without any notification, even though the list is now
            // empty.
            _selected = 0;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Log flags and the log file for the setup run; flags come from the registry, and the file
    /// stays open for the rest of the run.
    /// </summary>
    public class LogSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Values for the attr argument of Initialize.
        /// </summary>
        public static class LogFileFlags
        {
            /// <summary>
            /// Passed to Initialize as attr and forwarded unchanged to MsiEnableLog, where 0 sets
            /// no log attribute bits.
            /// </summary>
            public const int None = 0;
        }

        private string _logFilePath = "";
        private string _logMsiFilePath = "";
        private StreamWriter _logFile = null;

        /// <summary>
        /// Subkey path under HKEY_LOCAL_MACHINE; "\Setup" is appended to it for the flag values.
        /// </summary>
        private string _regQuadatoRoot = "";

        private bool _isVisible;
        private bool _addonPath;
        private bool _logAppend;
        private bool _logMsi;
        private bool _logSetup;
        private bool _logMsiMsg;
        /// <summary>
        /// Combined INSTALLLOGMODE bits for MsiEnableLog, stored by Initialize.
        /// </summary>
        private int _logMode;
        private int _logAttr;

        /// <summary>
        /// Only AddonPath raises PropertyChanged; the other flags change silently.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        public bool AddonPath
        {
            get { return _addonPath; }
            set
            {
                _addonPath = value;
                OnPropertyChanged("AddonPath");
            }
        }

        public bool LogAppend
        {
            get { return _logAppend; }
            set { _logAppend = value; }
        }

        public bool LogMsi
        {
            get { return _logMsi; }
            set { _logMsi = value; }
        }

        public bool LogSetup
        {
            get { return _logSetup; }
            set { _logSetup = value; }
        }

        public bool LogMsiMsg
        {
            get { return _logMsiMsg; }
            set { _logMsiMsg = value; }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Must run before the registry methods and LogSetMsiLogging; with an empty root they use
        /// the key "\Setup".
        /// </summary>
        public void Initialize(string regroot, int mode, int attr)
        {
            _regQuadatoRoot = regroot;
            _logMode = mode;
            _logAttr = attr;
        }
        public void LogFileOpen()
        {
            // Falls back to the common application data folder when the PUBLIC variable is not
            // defined.
            string publicDir = Environment.GetEnvironmentVariable("PUBLIC");
            if (publicDir == null)
                publicDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // Builds <public>\QUADATO\Setup one level at a time, creating each missing folder.
            string logDir = publicDir + "\\QUADATO";
            if (!Directory.Exists(logDir))
                Directory.CreateDirectory(logDir);

            logDir = logDir + "\\Setup";
            if (!Directory.Exists(logDir))
                Directory.CreateDirectory(logDir);

            string d = string.Format("{0:yyyy-MM-dd}", DateTime.Now);

            // With LogAppend a file is named by the day's date in yyyy-MM-dd form, so runs on the
            // same day share a file; otherwise all runs use Setup.log.
            _logFilePath = logDir + "\\Setup.log";
            if (LogAppend)
                _logFilePath = logDir + "\\Setup_" + d + ".log";

            // The MSI log path is fixed and only set here, so LogSetMsiLogging and
            // LogAppendMsiLogFile need LogFileOpen to have run first.
            _logMsiFilePath = logDir + "\\msi.log";
            
            // Without LogAppend the old Setup.log is deleted, so each run starts a new file.
            if (!LogAppend)
            {
                if (File.Exists(_logFilePath))
                    File.Delete(_logFilePath);
            }

            try
            {
                FileStream file;

                // An existing file is opened to append; a missing one is created.
                if (File.Exists(_logFilePath))
                {
                    file = File.Open(_logFilePath, FileMode.Append, FileAccess.Write);
                }
                else
                {
                    file = File.Open(_logFilePath, FileMode.Create, FileAccess.Write);
                }

                _logFile = new StreamWriter(file);
            }
            catch (Exception e)
            {
                // On failure only a message box is shown, and _logFile stays null, so every later
                // write, flush and merge is skipped.
                MessageBox.Show(e.ToString(), "Error open file " + _logFilePath);
            }

        }

        /// <summary>
        /// Lines are written only when the file is open and LogSetup is on; they stay in the
        /// writer's buffer until a flush.
        /// </summary>
        public void LogFileWriteLine(string ms)
        {
            if (_logFile != null)
            {
                if (LogSetup)
                    _logFile.WriteLine("QUADATO (c) " + ms);
            }
        }

        /// <summary>
        /// Same file and prefix as LogFileWriteLine, but gated by LogMsiMsg instead of LogSetup.
        /// </summary>
        public void LogFileWriteLineMsiMsg(string ms)
        {
            if (_logFile != null)
            {
                if (LogMsiMsg)
                    _logFile.WriteLine("QUADATO (c) " + ms);
            }
        }

        /// <summary>
        /// Flushes only when LogSetup is on, so with LogSetup off, lines written through
        /// LogFileWriteLineMsiMsg wait for the flush in LogAppendMsiLogFile.
        /// </summary>
        public void LogFileFlush()
        {
            if (_logFile != null)
            {
                if (LogSetup)
                    _logFile.Flush();
            }
        }

        public void LogFileGetConfig()
        {
            IsVisible = false;

            string envReader = Environment.GetEnvironmentVariable("EssConfigLog");
            if (envReader != null)
            {
                if (envReader.CompareTo("true") == 0)
                    IsVisible = true;
            }

            IsVisible = true;

            // Defaults used when the key or a value is missing; registry values can only switch
            // the first three off and LogMsiMsg on.
            LogAppend = true;
            LogMsi = true;
            LogSetup = true;
            LogMsiMsg = false;

            string rootPath = _regQuadatoRoot + "\\" + "Setup";

            // Opened read-only; a missing key leaves all defaults as set above.
            RegistryKey reg = Registry.LocalMachine.OpenSubKey(rootPath);
            if (reg != null)
            {
                // Values are matched as exact strings, case included, so a value such as "False"
                // or a DWORD 0 leaves the default in place.
                if (reg.GetValue("LogAppend") != null)
                {
                    if (reg.GetValue("LogAppend").ToString().CompareTo("false") == 0)
                        LogAppend = false;
                }

                if (reg.GetValue("LogMsi") != null)
                {
                    if (reg.GetValue("LogMsi").ToString().CompareTo("false") == 0)
                        LogMsi = false;
                }

                if (reg.GetValue("LogSetup") != null)
                {
                    if (reg.GetValue("LogSetup").ToString().CompareTo("false") == 0)
                        LogSetup = false;
                }

                if (reg.GetValue("LogMsiMsg") != null)
                {
                    if (reg.GetValue("LogMsiMsg").ToString().CompareTo("true") == 0)
                        LogMsiMsg = true;
                }
                reg.Close();
            }
        }

        /// <summary>
        /// Stores all four flags as the strings "true" and "false", the same form LogFileGetConfig
        /// reads back.
        /// </summary>
        public void LogFileSetConfig()
        {
            string rootPath = _regQuadatoRoot + "\\" + "Setup";

            // CreateSubKey opens the key for writing or creates it, which needs write access to
            // HKEY_LOCAL_MACHINE.
            RegistryKey reg = Registry.LocalMachine.CreateSubKey(rootPath);
            
            if (LogAppend)
                reg.SetValue("LogAppend", "true");
            else
                reg.SetValue("LogAppend", "false");

            if (LogMsi)
                reg.SetValue("LogMsi", "true");
            else
                reg.SetValue("LogMsi", "false");

            if (LogSetup)
                reg.SetValue("LogSetup", "true");
            else
                reg.SetValue("LogSetup", "false");


            if (LogMsiMsg)
                reg.SetValue("LogMsiMsg", "true");
            else
                reg.SetValue("LogMsiMsg", "false");
            reg.Close();
        }

        /// <summary>
        /// Copies the whole msi.log into the setup log between start and end marker lines, then
        /// deletes it so the next run's MSI log starts empty.
        /// </summary>
        public void LogAppendMsiLogFile()
        {
            if (_logFile != null)
            {
                if (LogMsi)
                {
                    _logFile.WriteLine("QUADATO (c) [Start copy MSI logfile] Filename: " + _logMsiFilePath);

                    FileStream file;

                    // Requires msi.log to exist, which holds once an install has run after
                    // LogSetMsiLogging enabled logging.
                    file = File.Open(_logMsiFilePath, FileMode.Open, FileAccess.Read);
                    StreamReader re = new StreamReader(file);
                    _logFile.Write(re.ReadToEnd());
                    // Flushed before the source is closed and deleted, so the copied text is
                    // written to disk first.
                    _logFile.Flush();
                    re.Close();
                    File.Delete(_logMsiFilePath);

                    _logFile.WriteLine("QUADATO (c) [End copy MSI logfile] Filename: " + _logMsiFilePath);

                    _logFile.Flush();
                }
            }
        }

        /// <summary>
        /// Sends the mode and attributes from Initialize and the msi.log path from LogFileOpen to
        /// Windows Installer; nothing is enabled when LogMsi is off.
        /// </summary>
        public void LogSetMsiLogging()
        {
            if (LogMsi)
                MSIdll.MsiEnableLog(_logMode, _logMsiFilePath, _logAttr);
        }
    }
}
