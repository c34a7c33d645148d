using System.Windows.Controls;
using MotorAutoSetup.Model;

namespace MotorAutoSetup.Pages
{
    /// <summary>
    /// Tuning Result画面（カラムとグラフ）
    /// </summary>
    public partial class TuningResultPage : UserControl
    {
        public TuningResultPage()
        {
            InitializeComponent();
            // The graph page builds its own view model; the measurement button stays hidden here.
            GraphHost.Content = new TuningResultGraphPage(false);
            // Each time the page is shown its new graph is redrawn with the selected columns.
            Loaded += (sender, e) => MotorAutoSetupManager.Instance.UpdateTuningResultGraph();
        }
    }
}
