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
    /// PageUserExperience.xaml 的交互逻辑
    /// </summary> 
    public partial class PageUserExperience : System.Windows.Controls.UserControl
    {
        #region 数据成员

        public bool ParticipateUserExperience { get; set; }

        #endregion

        public PageUserExperience()
        {
            InitializeComponent();
            // Opted in by default. IsChecked binds two-way, so ticking writes back here, but this
            // property raises no change notification, so it is set before the binding reads it.
            ParticipateUserExperience = true;
            // The checkbox binding names no source, so it resolves against this control.
            this.DataContext = this;
        }


        #region 事件处理方法

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

    }
}
