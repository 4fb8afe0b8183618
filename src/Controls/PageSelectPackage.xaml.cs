/*
 * Code-behind for a WPF wizard page with a package selector, three message labels and an embedded
 * browser that loads a registration page. ActivateLicenseRequest disables the Next button and the
 * package selector, starts navigation and a dispatcher timer, and sets NavigatedToRegistration to
 * 0. LoadCompletedEvent sets the flag to 1 and shortens the timer interval. TickEvent then
 * re-enables the controls, or, while the flag is still 0, shows a local error page built from an
 * HTML template and resource strings. SetMessages keeps each label's unformatted text so its
 * placeholder can be filled in again later.
 */
using System;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Net;
using System.IO;

namespace Quadato.Controls
{
    /// <summary>
    /// PageSelectPackage.xaml 的交互逻辑
    /// </summary> 
    public partial class PageSelectPackage : System.Windows.Controls.UserControl
    {
        #region 数据成员

        /// <summary>
        /// Set to 0 while a registration page load is pending, and to 1 once the page has loaded or
        /// when no load was started. TickEvent acts only on these two values.
        /// </summary>
        public int NavigatedToRegistration
        {
            get
            {
                return m_NavigatedToRegistration;
            }
            set
            {
                m_NavigatedToRegistration = value;
            }
        }

        /// <summary>
        /// Inserted as {0} into the error heading that TickEvent shows when the page fails to load.
        /// </summary>
        public string ProductName
        {
            get
            {
                return m_ProductName;
            }
            set
            {
                m_ProductName = value;
            }
        }

        /// <summary>
        /// Hold the unformatted text and the name of the label that SetMessages last filled in, so
        /// the next call can put its {0} placeholder back.
        /// </summary>
        private string m_LastMessageText = null;
        private string m_LastMessageControl = null;
        /// <summary>
        /// Each ActivateLicenseRequest call creates a new timer. It ticks every 4 seconds until a
        /// load completes, then every 2 seconds.
        /// </summary>
        private DispatcherTimer m_Timer = null;
        private int m_NavigatedToRegistration = 1;
        private string m_ProductName = null;
        /// <summary>
        /// The address last passed to ActivateLicenseRequest, shown as {0} in the second paragraph
        /// of the error page.
        /// </summary>
        private string m_Url = null;


        #endregion

        public PageSelectPackage()
        {
            InitializeComponent();
        }


        #region 事件处理方法

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region 公有方法

        /// <summary>
        /// 设置消息
        /// </summary>
        public void SetMessages(string control = null, string text = null)
        {
            // All three labels are hidden first, so at most one is visible after the call. Calling
            // with no arguments only hides them and restores the last template.
            SelectPackageMessageAllreadyInstalled.Visibility = System.Windows.Visibility.Collapsed;
            SelectPackageMessageFileNotFound.Visibility = System.Windows.Visibility.Collapsed;
            SelectPackageMessageFileCorrupt.Visibility = System.Windows.Visibility.Collapsed;

            // The template must be restored before the new label's Content is read below.
            // Otherwise a label shown twice would save its already formatted text and lose the
            // placeholder. Example: with template "Package {0} exists", after "Package A exists"
            // is shown, the next call puts the template back first.
            if (m_LastMessageControl != null)
            {
                if (m_LastMessageControl.CompareTo("AllreadyInstalled") == 0)
                    SelectPackageMessageAllreadyInstalled.Content = m_LastMessageText;
                else if (m_LastMessageControl.CompareTo("FileNotFound") == 0)
                    SelectPackageMessageFileNotFound.Content = m_LastMessageText;
                else if (m_LastMessageControl.CompareTo("FileCorrupt") == 0)
                    SelectPackageMessageFileCorrupt.Content = m_LastMessageText;
            }
            // An unknown control name leaves every label hidden. The label's Content must be set
            // and must be a valid format string, because it is passed to string.Format even when
            // text is null. Content is replaced only when text is given.
            if (control != null)
            {
                if (control.CompareTo("AllreadyInstalled") == 0)
                {
                    m_LastMessageControl = "AllreadyInstalled";
                    m_LastMessageText = SelectPackageMessageAllreadyInstalled.Content.ToString();
                    String s = m_LastMessageText;
                    s = string.Format(s, text);
                    if (text != null)
                        SelectPackageMessageAllreadyInstalled.Content = s;
                    SelectPackageMessageAllreadyInstalled.Visibility = System.Windows.Visibility.Visible;
                }
                else if (control.CompareTo("FileNotFound") == 0)
                {
                    m_LastMessageControl = "FileNotFound";
                    m_LastMessageText = SelectPackageMessageFileNotFound.Content.ToString();
                    String s = m_LastMessageText;
                    s = string.Format(s, text);
                    if (text != null)
                        SelectPackageMessageFileNotFound.Content = s;
                    SelectPackageMessageFileNotFound.Visibility = System.Windows.Visibility.Visible;
                }
                else if (control.CompareTo("FileCorrupt") == 0)
                {
                    m_LastMessageControl = "FileCorrupt";
                    m_LastMessageText = SelectPackageMessageFileCorrupt.Content.ToString();
                    String s = m_LastMessageText;
                    s = string.Format(s, text);
                    if (text != null)
                        SelectPackageMessageFileCorrupt.Content = s;
                    SelectPackageMessageFileCorrupt.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// With activate true, file must be an absolute URI. If new Uri throws, the catch leaves
        /// everything but m_Url as it was. With false, the browser is hidden and Next and the
        /// package selector are enabled again, without touching the timer.
        /// </summary>
        public void ActivateLicenseRequest(string file, bool activate = true)
        {
            if (activate == true)
            {
                m_Url = file;

                try
                {
                    Uri source = new Uri(file);

                    m_Timer = new DispatcherTimer();
                    m_Timer.Tick += new EventHandler(TickEvent);
                    // Four seconds is the time the page has to load before TickEvent shows the
                    // local error page.
                    m_Timer.Interval = new TimeSpan(0, 0, 4);

                    SelectPackageWebBrowser.Source = source;
                    SelectPackageWebBrowser.LoadCompleted += new LoadCompletedEventHandler(LoadCompletedEvent);
                    m_Timer.Start();
                    SelectPackageWebBrowser.Navigate(source);
                    // Marks the load as pending; LoadCompletedEvent sets the flag back to 1.
                    NavigatedToRegistration = 0;
                    ButtonNext.IsEnabled = false;
                    SelectPackagePackage.IsEnabled = false;
                }
                catch
                {
                    // Nothing to do
                }
            }
            else
            {
                SelectPackageWebBrowser.Visibility = System.Windows.Visibility.Collapsed;
                SelectPackageWebBrowser.IsEnabled = false;
                ButtonNext.IsEnabled = true;
                SelectPackagePackage.IsEnabled = true;
            }
        }

        public void SelectTargetIsVisible(bool isVisible)
        {
            if (isVisible == true)
            {
                SelectPackageTarget.Visibility = System.Windows.Visibility.Visible;
                SelectPackageTargetDescription.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                SelectPackageTarget.Visibility = System.Windows.Visibility.Collapsed;
                SelectPackageTargetDescription.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// Shows the browser and marks the load as done. The next tick, at the 2-second interval
        /// set here, enables Next and the package selector again.
        /// </summary>
        private void LoadCompletedEvent(object sender, NavigationEventArgs e)
        {
            SelectPackageWebBrowser.Visibility = System.Windows.Visibility.Visible;
            SelectPackageWebBrowser.IsEnabled = true;
            NavigatedToRegistration = 1;
            m_Timer.Interval = new TimeSpan(0, 0, 2);
        }

        private void TickEvent(object sender, EventArgs e)
        {
            // A flag still at 0 on a tick means no load has completed, so the page is replaced by
            // a fallback built from Pictures\TrialEdu.htm. If that file is missing, nothing
            // happens and the timer keeps ticking.
            if (NavigatedToRegistration == 0)
            {
                string file = AppDomain.CurrentDomain.BaseDirectory + "Pictures\\TrialEdu.htm";
                if (File.Exists(file) == true)
                {
                    FileStream aFile = File.Open(file, FileMode.Open, FileAccess.Read);
                    StreamReader sr = new StreamReader(aFile);
                    string text = sr.ReadToEnd();
                    aFile.Close();
                    string font_h1 = (string)Application.Current.FindResource("ID_WebAccessError_H1");
                    // Encoding runs before Format. HtmlEncode leaves braces unchanged, so the {0}
                    // placeholder still receives ProductName.
                    font_h1 = System.Net.WebUtility.HtmlEncode(font_h1);
                    font_h1 = string.Format(font_h1, ProductName);
                    string font_p2 = (string)Application.Current.FindResource("ID_WebAccessError_P2");
                    font_p2 = System.Net.WebUtility.HtmlEncode(font_p2);
                    // Without a URL, the second paragraph keeps its placeholder text as it is.
                    if(m_Url != null)
                        font_p2 = string.Format(font_p2, m_Url);
                    string font_p1 = (string)Application.Current.FindResource("ID_WebAccessError_P1");
                    font_p1 = System.Net.WebUtility.HtmlEncode(font_p1);
                    // The template receives the heading as {0}, the first paragraph as {1} and the
                    // second as {2}. Any literal brace in the HTML file must be doubled, or Format
                    // throws a FormatException.
                    text = string.Format(text, font_h1, font_p1, font_p2);
                    SelectPackageWebBrowser.NavigateToString(text);
                    SelectPackageWebBrowser.Visibility = System.Windows.Visibility.Visible;
                    SelectPackageWebBrowser.IsEnabled = true;

                }
            }
            else if (NavigatedToRegistration == 1)
            {
                // Stops the polling once the load is done and gives the controls back to the user.
                m_Timer.Stop();
                ButtonNext.IsEnabled = true;
                SelectPackagePackage.IsEnabled = true;
            }
        }
        #endregion

    }
}
