/*
 * Code-behind for a WPF user control that only builds its XAML-defined content in the constructor.
 * It holds no state, and its Loaded handler does nothing.
 */
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Forms;
using System.Windows.Resources;
using System.Windows.Threading;

namespace Quadato.Controls
{
    /// <summary>
    /// PageSelectVersion.xaml 的交互逻辑
    /// </summary> 
    public partial class PageSelectVersion : System.Windows.Controls.UserControl
    {
        #region 数据成员
        #endregion

        public PageSelectVersion()
        {
            InitializeComponent();
        }


        #region 事件处理方法

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

    }
}
