/*
 * Drives a step-by-step linear-motor setup exchange with the servo amplifier, one exchange per
 * call. TwoPhaseLock, ScaleDirection, DetectQvoltage and DetectQvoltageVCM are called repeatedly
 * and share NowStatus. From None they reset the request data and move to Initialize, and each call
 * in Initialize exchanges again until the amplifier reports Waiting. At that point a fresh data
 * object is loaded with the operation's request. In Waiting or Execute, each call exchanges again
 * and follows the amplifier's status to Success or Error. In Success or Error the calls do
 * nothing, so NowStatus must be set back to None before another run.
 */
namespace MotorAutoSetup.Model
{
    public class LinearAutoSetup
    {
        //通信エラー時のBitを除去するため
        private const int BitError = 128;

        //リニアモータ調整通信用の構造体
        private LinearAutoSetupData linearAutoSetupData;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LinearAutoSetup()
        {
            // StopPulseError is cleared here and MechanicalEndError starts false by default.
            // Neither is cleared anywhere else in this class, so once raised they stay set across
            // later runs.
            linearAutoSetupData = new LinearAutoSetupData();
            NowStatus = Status.None;
            StopPulseError = false;
        }

        /// <summary>
        /// リニアオートセットア実行要求ステータス
        /// </summary>
        public enum Status
        {
            None,
            Initialize,
            Waiting,
            Execute,
            Success,
            Error,
        }

        /// <summary>
        /// リニアオートセットア実行要求ステータス確認
        /// </summary>
        public Status NowStatus
        {
            get;
            set;
        }

        /// <summary>
        /// 停止パルス異常
        /// </summary>
        public bool StopPulseError
        {
            get;
            set;
        }

        /// <summary>
        /// 機械端到達エラー発生 
        /// </summary>
        public bool MechanicalEndError
        {
            get;
            set;
        }

        /// <summary>
        /// テーブルモード
        /// </summary>
        public byte SendMode
        {
            get
            {
                return ((byte)(this.linearAutoSetupData.SendMode));
            }
        }

        /// <summary>
        /// エラーコード
        /// </summary>
        public byte RecvErrorCode
        {
            get
            {
                return (this.linearAutoSetupData.ErrCode);
            }
        }

        /// <summary>
        /// 情報
        /// </summary>
        public byte RecvInformation
        {
            get
            {
                return (this.linearAutoSetupData.InformationData);
            }
        }

        /// <summary>
        /// QVoltage取得
        /// </summary>
        public int GetQvoltage()
        {
            return this.linearAutoSetupData.GetQvoltage();
        }

        /// <summary>
        /// 二相拘束
        /// </summary>
        public void TwoPhaseLock(LinearAutoSetupParameter linearAutoSetupParameter)
        {
            // The same state switch appears in each operation; only the Set call that loads the
            // request and the error decoding differ.
            switch (this.NowStatus)
            {
                case Status.None:
                    this.linearAutoSetupData.SetInitial();
                    this.NowStatus = Status.Initialize;
                    this.NowStatus = this.InitLinearAutoSetup();
                    if (this.NowStatus == Status.Waiting)
                    {
                        // The request is loaded only after InitLinearAutoSetup has swapped in a
                        // new data object, so it goes onto that fresh object. The next call passes
                        // it to the amplifier in RunLinearAutoSetup.
                        this.linearAutoSetupData.SetTwoPhaseLock(linearAutoSetupParameter);
                    }
                    break;

                case Status.Initialize:
                    this.NowStatus = this.InitLinearAutoSetup();
                    if (this.NowStatus == Status.Waiting)
                    {
                        this.linearAutoSetupData.SetTwoPhaseLock(linearAutoSetupParameter);
                    }
                    break;

                case Status.Waiting:
                case Status.Execute:
                    this.NowStatus = this.RunLinearAutoSetup();
                    if (this.NowStatus == Status.Error)
                    {
                        // The info code is read only after the run ends in Error. The four stop
                        // codes raise StopPulseError and the two mechanical-end codes raise
                        // MechanicalEndError; other codes raise neither flag.
                        var errcode = this.linearAutoSetupData.GetTwoPhaseLockInfo();
                        if (errcode == LinearAutoSetupData.TwoPhaseLockInfo.StopNinety
                            || errcode == LinearAutoSetupData.TwoPhaseLockInfo.StopZero
                            || errcode == LinearAutoSetupData.TwoPhaseLockInfo.StopScaleDirection
                            || errcode == LinearAutoSetupData.TwoPhaseLockInfo.StopStartPosition)
                            this.StopPulseError = true;
                        else if (errcode == LinearAutoSetupData.TwoPhaseLockInfo.MechanicalEndZero
                            || errcode == LinearAutoSetupData.TwoPhaseLockInfo.MechanicalEndOpenControl)
                            this.MechanicalEndError = true;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// スケール方向
        /// </summary>
        public void ScaleDirection(LinearAutoSetupParameter linearAutoSetupParameter)
        {
            switch (this.NowStatus)
            {
                case Status.None:
                    this.linearAutoSetupData.SetInitial();
                    this.NowStatus = Status.Initialize;
                    this.NowStatus = this.InitLinearAutoSetup();
                    if (this.NowStatus == Status.Waiting)
                    {
                        this.linearAutoSetupData.SetScaleDirection(linearAutoSetupParameter);
                    }
                    break;

                case Status.Initialize:
                    this.NowStatus = this.InitLinearAutoSetup();
                    if (this.NowStatus == Status.Waiting)
                    {
                        this.linearAutoSetupData.SetScaleDirection(linearAutoSetupParameter);
                    }
                    break;

                case Status.Waiting:
                case Status.Execute:
                    this.NowStatus = this.RunLinearAutoSetup();
                    if (this.NowStatus == Status.Error)
                    {
                        // Only the stop codes are decoded here, so this operation never sets
                        // MechanicalEndError.
                        var errCode = this.linearAutoSetupData.GetScaleDirectionInfo();
                        if (errCode == LinearAutoSetupData.ScaleDirectionInfo.StopNinety
                            || errCode == LinearAutoSetupData.ScaleDirectionInfo.StopZero
                            || errCode == LinearAutoSetupData.ScaleDirectionInfo.StopScaleDirection
                            || errCode == LinearAutoSetupData.ScaleDirectionInfo.StopStartPosition)
                            this.StopPulseError = true;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Qvoltage調整
        /// </summary>
        public void DetectQvoltage(LinearAutoSetupParameter linearAutoSetupParameter)
        {
            switch (this.NowStatus)
            {
                case Status.None:
                    this.linearAutoSetupData.SetInitial();
                    this.NowStatus = Status.Initialize;
                    this.NowStatus = this.InitLinearAutoSetup();
                    if (this.NowStatus == Status.Waiting)
                    {
                        this.linearAutoSetupData.SetDetectQvoltage(linearAutoSetupParameter);
                    }
                    break;

                case Status.Initialize:
                    this.NowStatus = this.InitLinearAutoSetup();
                    if (this.NowStatus == Status.Waiting)
                    {
                        this.linearAutoSetupData.SetDetectQvoltage(linearAutoSetupParameter);
                    }
                    break;

                case Status.Waiting:
                case Status.Execute:
                    // The Q-voltage runs raise no error flags; their outcome is seen only through
                    // NowStatus.
                    this.NowStatus = this.RunLinearAutoSetup();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// VCMのQvoltage自動調整
        /// </summary>
        public void DetectQvoltageVCM(LinearAutoSetupParameter linearAutoSetupParameter)
        {
            switch (this.NowStatus)
            {
                case Status.None:
                    this.linearAutoSetupData.SetInitial();
                    this.NowStatus = Status.Initialize;
                    this.NowStatus = this.InitLinearAutoSetup();
                    if (this.NowStatus == Status.Waiting)
                    {
                        this.linearAutoSetupData.SetDetectQvoltageVCM(linearAutoSetupParameter);
                    }
                    break;

                case Status.Initialize:
                    this.NowStatus = this.InitLinearAutoSetup();
                    if (this.NowStatus == Status.Waiting)
                    {
                        this.linearAutoSetupData.SetDetectQvoltageVCM(linearAutoSetupParameter);
                    }
                    break;

                case Status.Waiting:
                case Status.Execute:
                    this.NowStatus = this.RunLinearAutoSetup();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// 実行停止
        /// </summary>
        public Status StopLinearAutoSetup()
        {
            // Only None and Initialize are handled: the stop is an exchange with reset data, and
            // reaching amplifier Waiting is reported as Success. In any other state, the status is
            // returned unchanged without an exchange.
            switch (this.NowStatus)
            {
                case Status.None:
                    this.linearAutoSetupData.SetInitial();
                    this.NowStatus = Status.Initialize;
                    this.NowStatus = this.InitLinearAutoSetup();
                    if (this.NowStatus == Status.Waiting)
                    {
                        this.NowStatus = Status.Success;
                    }
                    break;

                case Status.Initialize:
                    this.NowStatus = this.InitLinearAutoSetup();
                    if (this.NowStatus == Status.Waiting)
                    {
                        this.NowStatus = Status.Success;
                    }
                    break;
            }

            return this.NowStatus;
        }

        /// <summary>
        /// モード解除
        /// </summary>
        public bool AmpCheckLinearAutoSetup()
        {
            // A one-off exchange with reset data that leaves NowStatus alone, whatever the
            // amplifier reports.
            this.linearAutoSetupData.SetInitial();

            if (!MotorAutoSetupManager.Instance.ServoAmp.ExeLinearAutoSetup(this.linearAutoSetupData))
            {
                return false;
            }

            // RecvErrorCode is a byte, so this test is true exactly when its top bit is set,
            // whatever the lower bits hold.
            if (this.RecvErrorCode >= LinearAutoSetup.BitError)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 実行中
        /// </summary>
        private Status RunLinearAutoSetup()
        {
            // サーボアンプから情報取得
            if (!MotorAutoSetupManager.Instance.ServoAmp.ExeLinearAutoSetup(this.linearAutoSetupData))
            {
                // A failed exchange and an error code of 128 or more both end the run, regardless
                // of the amplifier status.
                this.NowStatus = Status.Error;
            }
            else if (this.RecvErrorCode >= LinearAutoSetup.BitError)
            {
                this.NowStatus = Status.Error;
            }
            else
            {
                // 正常
                var currStatus = this.linearAutoSetupData.GetStatus();
                // From Waiting, the amplifier may still report Waiting. That keeps NowStatus
                // unchanged so the next call polls again, while Execute, Success and Error are
                // taken over.
                if (this.NowStatus == Status.Waiting)
                {
                    if (currStatus == LinearAutoSetupData.Status.Execute)
                    {
                        this.NowStatus = Status.Execute;
                    }
                    else if (currStatus == LinearAutoSetupData.Status.Success)
                    {
                        this.NowStatus = Status.Success;
                    }
                    else if (currStatus == LinearAutoSetupData.Status.Error)
                    {
                        this.NowStatus = Status.Error;
                    }
                }
                else
                {
                    // Once executing, an amplifier that drops back to Waiting counts as an error,
                    // while Execute keeps the run going.
                    if (currStatus == LinearAutoSetupData.Status.Waiting)
                    {
                        this.NowStatus = Status.Error;
                    }
                    else if (currStatus == LinearAutoSetupData.Status.Error)
                    {
                        this.NowStatus = Status.Error;
                    }
                    else if (currStatus == LinearAutoSetupData.Status.Success)
                    {
                        this.NowStatus = Status.Success;
                    }
                }
            }

            return this.NowStatus;
        }

        /// <summary>
        /// リニアオートセットア実行要求初期化
        /// </summary>
        private Status InitLinearAutoSetup()
        {
            // サーボアンプから情報取得
            if (!MotorAutoSetupManager.Instance.ServoAmp.ExeLinearAutoSetup(this.linearAutoSetupData))
            {
                // Same checks as RunLinearAutoSetup. Any amplifier status other than Waiting
                // leaves NowStatus at Initialize, so the next call retries.
                this.NowStatus = Status.Error;
            }
            else if (this.RecvErrorCode >= LinearAutoSetup.BitError)
            {
                this.NowStatus = Status.Error;
            }
            else if (this.linearAutoSetupData.GetStatus() == LinearAutoSetupData.Status.Waiting)
            {
                // A new data object is created as soon as the amplifier reports Waiting, so the
                // request loaded afterwards starts from a new instance rather than the object used
                // in this exchange.
                this.linearAutoSetupData = new LinearAutoSetupData();
                this.NowStatus = Status.Waiting;
            }
            else
            {
                this.NowStatus = Status.Initialize;
            }

            return this.NowStatus;
        }
    }
}
