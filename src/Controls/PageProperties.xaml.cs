/*
 * Code-behind for a user control whose public method locks or unlocks three groups of property
 * inputs: a program root field with its button, a customer code field, and a pair of mm/inch radio
 * buttons.
 */
using System.Windows;
using System.Windows.Controls;

namespace Quadato.Controls
{
    /// <summary>
    /// Interaktionslogik für PageProperties.xaml
    /// </summary>
    public partial class PageProperties : UserControl
    {
        public PageProperties()
        {
            InitializeComponent();
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each group is first reset to editable and enabled, then disabled only when its own flag
        /// is true, so every call fully replaces the previous lock state instead of adding to it.
        /// </summary>
        public void PropertyIsLocked(bool systemrootIsLocked, bool companycodeIsLocked, bool measurementIsLocked )
        {
            PropertiesProgramRoot.IsReadOnly = false;
            PropertiesProgramRoot.IsEnabled = true;
            PropertiesProgramRootButton.IsEnabled = true;
            if (systemrootIsLocked )
            {
                PropertiesProgramRoot.IsReadOnly = true;
                PropertiesProgramRoot.IsEnabled = false;
                PropertiesProgramRootButton.IsEnabled = false;
            }

            PropertiesCustomerCode.IsReadOnly = false;
            PropertiesCustomerCode.IsEnabled = true;
            if (companycodeIsLocked )
            {
                PropertiesCustomerCode.IsReadOnly = true;
                PropertiesCustomerCode.IsEnabled = false;
            }

            PropertiesMmRadioButton.IsEnabled = true;
            PropertiesInchRadioButton.IsEnabled = true;
            if (measurementIsLocked )
            {
                PropertiesMmRadioButton.IsEnabled = false;
                PropertiesInchRadioButton.IsEnabled = false;
            }
        }
    }
}
