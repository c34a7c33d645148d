/*
 * Hosts the tuning result graph view and binds it to a new TuningResultGraphPageVm built with the
 * start-button visibility flag, which code holding the page can reach through DataContextInstance.
 */
using MotorAutoSetup.ViewModel.Pages;
using System.Windows.Controls;

namespace MotorAutoSetup.Pages
{
    public partial class TuningResultGraphPage : UserControl
    {
        #region メンバー定数
        /// <summary>
        /// データコンテキスト
        /// </summary>
        public TuningResultGraphPageVm DataContextInstance { get; private set; }
        #endregion
        public TuningResultGraphPage(bool isVisibleStartMeasurementButton = false)
        {
            InitializeComponent();

            // Each page instance builds its own view model after InitializeComponent, and that
            // view model registers its own event handlers.
            DataContextInstance = new TuningResultGraphPageVm(isVisibleStartMeasurementButton);
            DataContext = DataContextInstance;
        }
    }
}
