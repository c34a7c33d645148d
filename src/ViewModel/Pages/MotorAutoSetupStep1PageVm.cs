/*
 * Step 1 page view model: it lists motor and scale parameters and edits the support-input magnetic
 * pole pitch. The pitch and the decimal flag live on the manager singleton, so every page sees the
 * same values. An accepted pitch is converted to pulses per pole and written into the amplifier
 * parameter set.
 */
using System.Collections.Generic;
using System.Linq;
using MotorAutoSetup.Model;

namespace MotorAutoSetup.ViewModel.Pages
{
    /// <summary>
    /// Step1画面：モータとスケールのパラメータ、サポート入力磁極ピッチ
    /// </summary>
    public class MotorAutoSetupStep1PageVm : MotorAutoSetupStepPageBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MotorAutoSetupStep1PageVm()
        {
            // The list is taken once, when the page is constructed.
            Parameters = MotorAutoSetupManager.Instance.ServoAmp.Parameters.GetAllParameter().Where(p => p.Assort == 9 || p.Assort == 3).ToList();
        }

        /// <summary>
        /// モータ（Pr9）とスケール（Pr3）のパラメータ
        /// </summary>
        public List<ParametersConfig> Parameters { get; }

        /// <summary>
        /// 小数点表示か
        /// </summary>
        public bool IsDecimal
        {
            get { return MotorAutoSetupManager.Instance.IsDecimal; }
            set
            {
                // The upper limit is raised as changed too, so the binding re-reads it from the
                // manager after a display-mode change.
                MotorAutoSetupManager.Instance.IsDecimal = value;
                OnPropertyChanged(() => IsDecimal);
                OnPropertyChanged(() => SupportInputMagneticPolePitchMaxValue);
            }
        }

        /// <summary>
        /// サポート入力磁極ピッチの上限値
        /// </summary>
        public long SupportInputMagneticPolePitchMaxValue => MotorAutoSetupManager.Instance.CalcSupportInputMagneticPolePitchMaxValue();

        /// <summary>
        /// サポート入力磁極ピッチ（上限を超える値、またはPr9.30の範囲を超える値は受け付けない）
        /// 受け付けた値から計算した1磁極あたり指令数をPr9.30に設定する
        /// </summary>
        public long SupportInputMagneticPolePitch
        {
            get { return MotorAutoSetupManager.Instance.SupportInputMagneticPolePitch; }
            set
            {
                var manager = MotorAutoSetupManager.Instance;
                // The old value is kept so it can be restored when the computed pulse count is out
                // of range.
                long old = manager.SupportInputMagneticPolePitch;
                if (value <= SupportInputMagneticPolePitchMaxValue)
                {
                    manager.SupportInputMagneticPolePitch = value;
                    // The pitch is stored before the calculation because
                    // `CalcSupportInputPulsePerMagneticPole` reads it from the manager.
                    long pulse = manager.CalcSupportInputPulsePerMagneticPole();
                    if (manager.IsOverSupportInputPulsePerMagneticPole(pulse))
                    {
                        // If the pulse count is out of range, the old pitch is restored and Pr9.30
                        // is left as it was.
                        manager.SupportInputMagneticPolePitch = old;
                    }
                    else
                    {
                        manager.ServoAmp.Parameters.GetParameter(9, 30).NumericValue = pulse;
                    }
                }
                // This is raised even when the value is rejected. For example, with a limit of
                // 1000, entering 1200 stores nothing, and the notification makes the bound box
                // show the old pitch again.
                OnPropertyChanged(() => SupportInputMagneticPolePitch);
            }
        }
    }
}
