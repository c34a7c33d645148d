/*
 * Main window code-behind that only loads its XAML-defined layout.
 */
using System.Windows;

namespace MotorAutoSetup.View
{
    /// <summary>
    /// MotorAutoSetupウィンドウ
    /// </summary>
    public partial class MotorAutoSetupWindow : Window
    {
        public MotorAutoSetupWindow()
        {
            InitializeComponent();
        }
    }
}
