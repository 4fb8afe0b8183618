/*
 * Code-behind for a removal page that shows or hides a reboot notice, a company representation
 * panel, an expander and three info text blocks. SetInfo makes at most one of the three info
 * blocks visible, chosen by the name "Remove", "Removing" or "RemoveReady", and may fill that
 * block's text through string.Format. The two fields carry the chosen block's unformatted text
 * from one SetInfo call to the next, so the next call can restore it before formatting again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;


namespace Quadato.Controls
{
    /// <summary>
    /// Interaktionslogik für PageRemove.xaml
    /// </summary>
    public partial class PageRemove : UserControl
    {
        /// <summary>
        /// Unformatted text of the info block last chosen by SetInfo, saved before any formatting
        /// so the next call can write it back.
        /// </summary>
        private string m_LastInfoText = null;
        /// <summary>
        /// Name of that block, one of the three names SetInfo accepts; null until SetInfo first
        /// selects a block.
        /// </summary>
        private string m_LastInfoControl = null;

        #region Creation

        public PageRemove()
        {
            InitializeComponent();
        }

        #region Event Functions

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #endregion

        #region Set Functions

        /// <summary>
        /// Hidden rather than Collapsed, so the notice keeps its layout space when it is not shown.
        /// </summary>
        public void RebootIsVisible(bool isVisible)
        {
            if (isVisible)
                RemoveReboot.Visibility = System.Windows.Visibility.Visible;
            else
                RemoveReboot.Visibility = System.Windows.Visibility.Hidden;
        }

        public void ActivateExpanderData(bool activate)
        {
            if (activate)
            {
                RemoveExpanderButton.IsExpanded = true;
            }
            else
            {
                RemoveExpanderButton.IsExpanded = false;
            }
        }

        /// <summary>
        /// The panel becomes visible whenever activate is true, whether or not the file exists.
        /// </summary>
        public void ActivateCompanyRepresentation(string file, bool activate = true)
        {
            if (activate)
            {
                if (File.Exists(file))
                {
                    Uri uriSource = new Uri(file);
                }

                RemoveCompanyRepresentation.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                RemoveCompanyRepresentation.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// All three blocks are hidden first, so a call with no control, or an unknown name, leaves
        /// none visible, while the last template is still restored.
        /// </summary>
        public void SetInfo(string control = null, string text = null)
        {
            RemoveInfoRemoving.Visibility = System.Windows.Visibility.Hidden;
            RemoveInfo.Visibility = System.Windows.Visibility.Hidden;
            RemoveInfoReady.Visibility = System.Windows.Visibility.Hidden;

            // Restoring matters because "Removing" and "RemoveReady" overwrite their Text with the
            // formatted result; without it, a second call would format text that no longer holds
            // its placeholder.
            if (m_LastInfoControl != null)
            {
                if (m_LastInfoControl.CompareTo("Remove") == 0)
                    RemoveInfo.Text = m_LastInfoText;
                else if (m_LastInfoControl.CompareTo("Removing") == 0)
                    RemoveInfoRemoving.Text = m_LastInfoText;
                else if (m_LastInfoControl.CompareTo("RemoveReady") == 0)
                    RemoveInfoReady.Text = m_LastInfoText;
            }

            if (control != null)
            {
                if (control.CompareTo("Remove") == 0)
                {
                    m_LastInfoControl = control;
                    m_LastInfoText = RemoveInfo.Text;

                    RemoveInfo.Visibility = System.Windows.Visibility.Visible;
                }
                else if (control.CompareTo("Removing") == 0)
                {
                    m_LastInfoControl = control;
                    m_LastInfoText = RemoveInfoRemoving.Text;
                    string txt = m_LastInfoText;
                    // Example: template "Removing {0}" with text "App" gives "Removing App";
                    // Format also runs when text is null, but its result is then discarded.
                    txt = string.Format(txt, text);
                    if (text != null)
                        RemoveInfoRemoving.Text = txt;

                    RemoveInfoRemoving.Visibility = System.Windows.Visibility.Visible;
                }
                else if (control.CompareTo("RemoveReady") == 0)
                {
                    m_LastInfoControl = control;
                    m_LastInfoText = RemoveInfoReady.Text;
                    string txt = m_LastInfoText;
                    // Unlike the "Removing" branch, Text is always reassigned here; with null text
                    // this just writes the restored template back.
                    if (text != null)
                        txt = string.Format(txt, text);
                    RemoveInfoReady.Text = txt;

                    RemoveInfoReady.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        #endregion
    }
}
