/*
 * Turns a frequency-response measurement into two current-loop gain values. DataInit sizes the
 * three result arrays to DataNum and stores the sampling cycle. SetCarrierFrequency stores the
 * carrier code and derives SamplingRate. SetFFTGainConf then fills the private coefficients from
 * the carrier code, the sampling cycle, an input-voltage code and servo parameter (9,0). Once the
 * arrays hold data, SetSmoothing and FrequencyCalc rewrite DiffAmplitude and DiffPhase in place.
 * FFTMeasure reads those arrays and the coefficients, and hands back the gains through its ref
 * arguments.
 */
using System;
using System.Collections.Generic;

namespace MotorAutoSetup.Model
{
    public class FFTParameter
    {
        /// <summary>
        /// 印加電圧
        /// </summary>
        public int Amplitude
        {
            get;
            set;
        } = 30;

        /// <summary>
        /// 取得データ数
        /// </summary>
        public int DataNum
        {
            get;
            set;
        } = 4096;

        /// <summary>
        /// 測定モード設定数
        /// </summary>
        public int MeasurementModes
        {
            get;
        } = 3;

        /// <summary>
        /// FFTデータ格納用
        /// </summary>
        public List<FFTData> FFTdatas
        {
            get;
            set;
        } = new List<FFTData>();

        /// <summary>
        /// ステータス確認
        /// </summary>
        public Status NowStatus
        {
            get;
            set;
        } = Status.Error;

        /// <summary>
        /// Nothing in this class assigns NowStatus, so it stays at its initial Error until a caller
        /// sets it.
        /// </summary>
        public enum Status
        {
            PrevFFT,
            DataGet,
            Sampling,   // 取得状態
            Success,    // FFT実行要求完了状態
            Error,      // FFT実行要求エラー状態
        }

        /// <summary>
        /// オフセット
        /// </summary>
        public int Offset
        {
            get;
            set;
        }

        /// <summary>
        /// 入力指令サンプリング時間
        /// </summary>
        public int SamplingRate
        {
            get;
            set;
        }

        /// <summary>
        /// QVoltage
        /// </summary>
        public int PNvoltage
        {
            get;
            set;
        }

        /// <summary>
        /// PositionPGainから高調波除去なしの速度出力データ実数部／虚数部
        /// </summary>
        public double[] OriginalOutput
        {
            get;
            set;
        }

        /// <summary>
        /// 振幅差分補正後ゲインデータ実数部／虚数部
        /// </summary>
        public double[] DiffAmplitude
        {
            get;
            set;
        }

        /// <summary>
        /// 周波数差分補正後の位相差分
        /// </summary>
        public double[] DiffPhase
        {
            get;
            set;
        }

        /// <summary>
        /// エラーコード(FFT測定通信異常時のエラー要因)
        /// </summary>
        public byte ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// Both fields start at -1 as a not-set marker. DataInit replaces samplingCycle and
        /// SetCarrierFrequency replaces carrierFrequency. While the carrier is -1, every switch on
        /// it takes its default branch.
        /// </summary>
        private double samplingCycle = -1;
        private long carrierFrequency = -1;

        /// <summary>
        /// These are filled by SetFFTGainConf and read only by FFTMeasure. FFTMeasure can lower
        /// magnificationCurRspGain, and the next SetFFTGainConf restores the table value.
        /// </summary>
        private double smpCurlpCoef;
        private double curPropCoef;
        private double curInteCoef;
        private double inVoltageCoef;
        private int magnificationCurRspGain;
        private double magnificationGainCoef;
        private double delayTime;

        /// <summary>
        /// 初期化
        /// </summary>
        public void DataInit(double samplingCycle)
        {
            // The arrays are sized from DataNum at this moment, so DataNum must not grow
            // afterwards, because the smoothing, phase correction and measurement all index up to
            // DataNum - 1. Earlier contents are dropped.
            this.OriginalOutput = new double[this.DataNum];
            this.DiffAmplitude = new double[this.DataNum];
            this.DiffPhase = new double[this.DataNum];
            this.samplingCycle = samplingCycle;
        }

        /// <summary>
        /// PWM周期を計算する
        /// </summary>
        public int GetPwmMax()
        {
            int pwmMax;

            // Codes outside 0 to 3, including the not-set -1, fall to the default count.
            switch (this.carrierFrequency)
            {
                case 0:
                    pwmMax = 1666;          //PWM設定値 [周波数：6000Hz]
                    break;
                case 1:
                    pwmMax = 1666;          //PWM設定値 [周波数：12000Hz]
                    break;
                case 2:
                    pwmMax = 1250;          //PWM設定値 [周波数：16000Hz]
                    break;
                case 3:
                    pwmMax = 833;           //PWM設定値 [周波数：24000Hz]
                    break;
                default:
                    pwmMax = 1666;          //PWM設定値 [周波数：6000Hz]
                    break;
            }

            return pwmMax;
        }

        /// <summary>
        /// FFT測定用Gain設定
        /// </summary>
        public void SetFFTGainConf(long inVoltage)
        {
            // The four helpers write separate fields and read only carrierFrequency,
            // samplingCycle, inVoltage and servo parameters, so their order here does not matter.
            // DataInit and SetCarrierFrequency must run first; otherwise the default carrier
            // branches and a samplingCycle of -1 feed into the coefficients.
            this.SetDelayPhaseCoef(inVoltage);
            this.SetSmpCalcCoef();
            this.SetVoltageCoef(inVoltage);
            this.SetGainMagnification(inVoltage);
        }

        /// <summary>
        /// キャリア周波数
        /// </summary>
        public void SetCarrierFrequency(long carrierFrequency)
        {
            // Only SamplingRate is refreshed here. The coefficients from SetFFTGainConf keep the
            // previous carrier's values until that method runs again.
            this.carrierFrequency = carrierFrequency;
            this.SetSamplingRate();
        }

        /// <summary>
        /// Input Output 値を配列に反映
        /// </summary>
        public void SetInputOutputData(int index, double iData, double oData)
        {
            // FFTdatas starts empty, so an entry must already exist at index, or the List indexer
            // throws ArgumentOutOfRangeException. Index and Data of that entry are left as they
            // were.
            this.FFTdatas[index].Input = iData;
            this.FFTdatas[index].Output = oData;
        }

        /// <summary>
        /// 平均処理
        /// </summary>
        public bool SetSmoothing(int sNum)
        {
            double abssum = 0;
            double phsum = 0;
            double absmax;
            double absmin;
            double phmax;
            double phmin;

            // The working copies get sNum extra slots at each end, so every window of 2*sNum+1
            // values around an original index stays in range. Reading from the copies also keeps
            // averages written below out of later windows.
            double[] tmpabs = new double[this.DataNum + (sNum * 2)];
            double[] tmpph = new double[this.DataNum + (sNum * 2)];

            int i = 0;
            int j = 0;

            //計算データ格納
            for (i = 0; i < this.DataNum; i++)
            {
                tmpabs[sNum + i] = this.DiffAmplitude[i];
                tmpph[sNum + i] = this.DiffPhase[i];
            }

            //前後sNum個のデータをコピー
            for (i = 0; i < sNum; i++)
            {
                // The padding repeats the first and last sample. The index DataNum - 1 + 2*sNum -
                // i fills the top sNum slots from the end downwards.
                tmpabs[i] = this.DiffAmplitude[0];
                tmpph[i] = this.DiffPhase[0];
                tmpabs[(this.DataNum - 1 + (sNum * 2)) - i] = this.DiffAmplitude[this.DataNum - 1];
                tmpph[(this.DataNum - 1 + (sNum * 2)) - i] = this.DiffPhase[this.DataNum - 1];
            }

            // 平均処理
            for (i = sNum; i < this.DataNum + sNum; i++)
            {
                //最大・最小
                absmax = tmpabs[i];
                absmin = tmpabs[i];
                phmax = tmpph[i];
                phmin = tmpph[i];

                //指定分の振幅差分データと位相差分データを比較
                for (j = i - sNum; j <= (i + sNum); j++)
                {
                    //振幅
                    if (absmax < tmpabs[j])
                    {
                        absmax = tmpabs[j];
                    }
                    if (absmin > tmpabs[j])
                    {
                        absmin = tmpabs[j];
                    }

                    //位相
                    if (phmax < tmpph[j])
                    {
                        phmax = tmpph[j];
                    }
                    if (phmin > tmpph[j])
                    {
                        phmin = tmpph[j];
                    }
                    abssum += tmpabs[j];
                    phsum += tmpph[j];
                }
                // One largest and one smallest value are dropped, and the remaining 2*sNum - 1 are
                // averaged. With sNum = 1, the window 1, 5, 2 gives (8 - 5 - 1) / 1 = 2, the
                // median of three. With sNum = 2, the middle three of five are averaged.
                this.DiffAmplitude[i - sNum] = (abssum - absmax - absmin) / ((sNum * 2) + 1 - 2);
                this.DiffPhase[i - sNum] = (phsum - phmax - phmin) / ((sNum * 2) + 1 - 2);
                abssum = phsum = 0;
            }
            return true;
        }

        /// <summary>
        /// 周波数差分補正
        /// </summary>
        public void FrequencyCalc()
        {
            int i = 0;

            for (i = 0; i < this.DataNum; i++)
            {
                // SamplingRate + 1 cancels out, and GetFreq(i) times samplingCycle is i / DataNum,
                // so the added phase is i * 360 / DataNum degrees. With DataNum 4096, index 1024
                // gains 90 degrees and index 4095 about 359.9.
                this.DiffPhase[i] = this.DiffPhase[i] + ((this.GetFreq(i) / (this.SamplingRate + 1)) / (1 / this.samplingCycle / (this.SamplingRate + 1))) * 360.0;
            }
        }

        /// <summary>
        /// FFT測定
        /// </summary>
        public bool FFTMeasure(ref double curPropGain, ref double curInteGain)
        {
            // 変数初期化
            int i = 0;
            int j = 0;
            double dif1 = 0.0;
            double[] calcdata = new double[this.DataNum];
            double freq = 0;

            double gkq;
            double giq;

            int gkr;
            int gir;

            int tmpGvsgain;
            int tmpGvigain;

            int kt;

            int magnificationGgain;

            int tmpLM;
            double curRspCoef;

            // The display value of parameter (9,0) is read once here. A value of 3 selects the
            // formulas below, and the same test picks the coefficient set in SetSmpCalcCoef.
            ParametersConfig motorType = MotorAutoSetupManager.Instance.ServoAmp.Parameters.GetParameter(9, 0);

            //-45度以下になるところを探す
            for (i = 1; i < this.DataNum; i++)
            {
                //delayTime × 360
                dif1 = -this.GetFreq(i) / (this.SamplingRate + 1) * this.delayTime * 360.0;

                //高域通過フィルタによる遅れを補償する
                calcdata[i] = this.DiffPhase[i] - dif1;

                // Subtracting the negative dif1 adds GetFreq(i)/(SamplingRate+1)*delayTime*360
                // degrees, which is nothing when delayTime is 0. freq stays 0 until the first
                // match, so j records only the lowest index from 1 upward whose compensated phase
                // is at or below -45 degrees.
                if (Math.Abs(Math.Round(freq, 5, MidpointRounding.AwayFromZero)) <= 0.00001)
                {
                    if (calcdata[i] <= -45.0000)
                    {
                        freq = this.GetFreq(i) / (this.SamplingRate + 1);
                        j = i;
                    }
                }
            }

            //該当する位相がなければ、ゲインを更新せずに終了
            if (Math.Abs(Math.Round(this.GetFreq(j), 5, MidpointRounding.AwayFromZero)) <= 0.00001)
            {
                // With no match, j is still 0 and GetFreq(0) is 0, so the method returns true
                // before the ref arguments are touched and the caller's gains keep their values.
                return true;
            }

            // 定数・必要係数計算
            double w1 = 0.0;
            double k1 = 0.0;
            double Kw = 1.0 / (6.283185308 * this.GetFreq(j) / (this.SamplingRate + 1));
            double Pr = 0.0;

            //インバースゲイン算出
            Pr = (1.0 / Math.Pow(10.0, (this.DiffAmplitude[j] + 3.0) / 20.0));
            // Pr is 10 raised to -(DiffAmplitude[j] + 3) / 20. An amplitude difference of -3 gives
            // Pr = 1, and one of 17 gives 0.1. w1 takes Pr directly, while k1 scales it by Kw and
            // 1000.
            w1 = Pr;
            k1 = Kw * Pr * 1000.0;

            // サイン波とコサイン波のCurPLPGain算出
            curPropGain = 0.0;
            curInteGain = 0.0;
            // A display value of 15 for parameter (9,6) gives an oscVCoef of 1.5.
            double oscVCoef = MotorAutoSetupManager.Instance.ServoAmp.Parameters.GetParameter(9, 6).DisplayValue / 10.0;     //発振電圧係数

            // Both branches compute the proportional gain the same way. For motor types other than
            // 3, the integral gain is further multiplied by smpCurlpCoef and 1.732.
            if (motorType.DisplayValue == 3)
            {
                curPropGain = this.curPropCoef * 1000.0 * k1 * 100.0 * 100.0 * oscVCoef * 10.0;   //後のキャストで整数になるので10^n倍して帳尻を合わせる
                curInteGain = this.curInteCoef * 1000.0 * w1 * 100.0 * 100.0 * oscVCoef * 10.0;   //後のキャストで整数になるので10^n倍して帳尻を合わせる
            }
            else
            {
                curPropGain = this.curPropCoef * 1000.0 * k1 * 100.0 * 100.0 * oscVCoef * 10.0;   //後のキャストで整数になるので10^n倍して帳尻を合わせる
                curInteGain = this.curInteCoef * 1000.0 * w1 * 100.0 * 100.0 * oscVCoef * 10.0 * (this.smpCurlpCoef) * 1.732f;   //後のキャストで整数になるので10^n倍して帳尻を合わせる
            }

            // 入力電圧に依存する電圧換算補償係数を乗算することで、入力指令換算で測定されたCurPropGain、CurIntCurPropGainを
            // ドライバ内へ設定するPN電圧ベースの値に変換する。

            gkq = curPropGain / (this.inVoltageCoef);
            // inVoltageCoef is set only by SetVoltageCoef. If no mask matched there, it still
            // holds its earlier value, which is 0 on a new instance.
            giq = curInteGain / (this.inVoltageCoef);

            // Example: a curPropGain of 12345.6 with inVoltageCoef 24 gives gkq 514.4 and gkr 514.
            // With a magnificationGainCoef of 0.6, tmpGvsgain becomes 308.
            gkr = (int)Math.Floor(gkq);
            gir = (int)Math.Floor(giq);

            // ゲイン倍率を乗算する
            tmpGvsgain = (int)Math.Floor(gkr * this.magnificationGainCoef);
            tmpGvigain = (int)Math.Floor(gir * this.magnificationGainCoef);

            //PNvoltageに収まるように制限をかける。(16bitで32767上限)
            if (tmpGvsgain > 32767)
            {
                tmpGvsgain = 32767;
            }
            if (tmpGvigain > 32767)
            {
                tmpGvigain = 32767;
            }

            //PN電圧に合わせてMagCurRspGainを調整する
            int limV = (int)Math.Floor(this.PNvoltage / 1.5);		//%
            curRspCoef = 1000.0 / (2.0 * Math.PI * this.magnificationCurRspGain * 10);
            if (motorType.DisplayValue == 3)
            {
                tmpLM = (int)Math.Floor(k1 / 1000.0 / (curRspCoef / 1000.0) * oscVCoef);
            }
            else
            {
                tmpLM = (int)Math.Floor(k1 / 1000.0 / (curRspCoef / 1000.0) * (oscVCoef * Math.Sqrt(2)));
            }

            if (limV < tmpLM)
            {
                // When tmpLM exceeds limV, the multiplier is divided by their ratio, floored and
                // kept at least 1: multiplier 60, tmpLM 300 and limV 100 give 20. If limV is 0,
                // any positive tmpLM makes the ratio infinite and the multiplier 1.
                magnificationGgain = (int)Math.Floor(this.magnificationCurRspGain / ((double)tmpLM / limV));
                if (magnificationGgain < 1)
                {
                    magnificationGgain = 1;
                }
                // The reduced multiplier is stored in the field, so another FFTMeasure without
                // SetFFTGainConf in between starts from it.
                this.magnificationCurRspGain = magnificationGgain;

                // Every table in SetGainMagnification pairs magnificationGainCoef with
                // magnificationCurRspGain / 100. This step therefore redoes the earlier scaling
                // with the reduced multiplier, using integer division: gkr 514 with multiplier 20
                // gives 102.
                tmpGvsgain = (gkr * this.magnificationCurRspGain) / 100;
                tmpGvigain = (gir * this.magnificationCurRspGain) / 100;
            }

            kt = 0;
            // Counts samples within ±200, each once. The last sample is not examined.
            for (i = 0; i < (this.DataNum - 1); i++)
            {
                if (this.OriginalOutput[i] >= 0 && this.OriginalOutput[i] < 200)
                {
                    kt = kt + 1;
                }

                if (this.OriginalOutput[i] >= -200 && this.OriginalOutput[i] < 0)
                {
                    kt = kt + 1;
                }
            }
            // DataNum / 2 is integer division. With 4096 samples the measurement fails once 2049
            // or more samples lie in the band.
            if (kt > (this.DataNum / 2))
            {
                curPropGain = 0;
                curInteGain = 0;
                return false;//振動が小さすぎて測定できなかった
            }
            curPropGain = tmpGvsgain;
            curInteGain = tmpGvigain;

            return true;
        }

        /// <summary>
        /// 周波数計算
        /// </summary>
        private double GetFreq(int value)
        {
            // Bin value is divided by samplingCycle and by DataNum. Index 0 yields 0 for any
            // nonzero samplingCycle, which FFTMeasure uses as its no-match test.
            return value / this.samplingCycle / this.DataNum;
        }

        /// <summary>
        /// ゲイン倍率
        /// </summary>
        private void SetGainMagnification(long inVoltage)
        {
            // Masks are tested with both of their bits required, so a code like 1792 matches 1536
            // before the 1280 test is reached. Within each mask, the carrier code picks the pair,
            // and the not-set -1 falls to default.
            if ((inVoltage & 1536) == 1536)
            {
                switch (this.carrierFrequency)
                {
                    case 0:
                        this.magnificationGainCoef = 0.3;
                        this.magnificationCurRspGain = 30;
                        break;
                    case 1:
                        this.magnificationGainCoef = 0.6;
                        this.magnificationCurRspGain = 60;
                        break;
                    case 2:
                        this.magnificationGainCoef = 0.55;
                        this.magnificationCurRspGain = 55;
                        break;
                    case 3:
                        this.magnificationGainCoef = 0.4;
                        this.magnificationCurRspGain = 40;
                        break;
                    default:
                        this.magnificationGainCoef = 0.6;
                        this.magnificationCurRspGain = 60;
                        break;
                }
            }
            else if ((inVoltage & 1280) == 1280)
            {
                switch (this.carrierFrequency)
                {
                    case 0:
                        this.magnificationGainCoef = 0.3;
                        this.magnificationCurRspGain = 30;
                        break;
                    case 1:
                        this.magnificationGainCoef = 0.4;
                        this.magnificationCurRspGain = 40;
                        break;
                    case 2:
                        this.magnificationGainCoef = 0.3;
                        this.magnificationCurRspGain = 30;
                        break;
                    case 3:
                        this.magnificationGainCoef = 0.4;
                        this.magnificationCurRspGain = 40;
                        break;
                    default:
                        this.magnificationGainCoef = 0.4;
                        this.magnificationCurRspGain = 40;
                        break;
                }
            }
            else
            {
                switch (this.carrierFrequency)
                {
                    case 0:
                        this.magnificationGainCoef = 0.4;
                        this.magnificationCurRspGain = 40;
                        break;
                    case 1:
                        this.magnificationGainCoef = 0.8;
                        this.magnificationCurRspGain = 80;
                        break;
                    case 2:
                        this.magnificationGainCoef = 0.55;
                        this.magnificationCurRspGain = 55;
                        break;
                    case 3:
                        this.magnificationGainCoef = 0.4;
                        this.magnificationCurRspGain = 40;
                        break;
                    default:
                        this.magnificationGainCoef = 0.4;
                        this.magnificationCurRspGain = 40;
                        break;
                }
            }
        }

        /// <summary>
        /// 電圧依存補償値
        /// </summary>
        private void SetVoltageCoef(long inVoltage)
        {
            // Order matters because masks overlap: 1536 also passes the 1024 test and 768 also
            // passes the 256 test, so the larger masks come first. A code matching none leaves
            // inVoltageCoef unchanged.
            if ((inVoltage & 1536) == 1536)
            {
                this.inVoltageCoef = 48.0;
            }
            else if ((inVoltage & 1280) == 1280)
            {
                this.inVoltageCoef = 24.0;
            }
            else if ((inVoltage & 1024) == 1024)
            {
                this.inVoltageCoef = 566.0;
            }
            else if ((inVoltage & 768) == 768)
            {
                this.inVoltageCoef = 282.0;
            }
            else if ((inVoltage & 256) == 256)
            {
                this.inVoltageCoef = 141.0;
            }
        }

        /// <summary>
        /// 遅延時間係数
        /// </summary>
        private void SetDelayPhaseCoef(long inVoltage)
        {
            // The two masks tested first elsewhere give no delay. Otherwise delayTime is
            // samplingCycle times a carrier factor, for example 2 cycles for code 1.
            if ((inVoltage & 1536) == 1536
                || (inVoltage & 1280) == 1280)
            {
                this.delayTime = 0;
            }
            else
            {
                switch (this.carrierFrequency)
                {
                    case 0:
                        this.delayTime = this.samplingCycle * 1.0000;
                        break;
                    case 1:
                        this.delayTime = this.samplingCycle * 2;
                        break;
                    case 2:
                        this.delayTime = this.samplingCycle * 2.500;
                        break;
                    case 3:
                        this.delayTime = this.samplingCycle * 0;			//0 [us]
                        break;
                    default:
                        this.delayTime = this.samplingCycle * 1.0000;
                        break;

                }
            }
        }

        /// <summary>
        /// 算出係数
        /// </summary>
        private void SetSmpCalcCoef()//Gain No.9
        {
            //座金タイプとナット直結タイプ（10^-5[A/LSB*rad/s]）
            if (MotorAutoSetupManager.Instance.ServoAmp.Parameters.GetParameter(9, 0).DisplayValue == 3)
            {
                // In this branch smpCurlpCoef is not set. It is used only for motor types other than 3
                // in FFTMeasure, so the two checks must stay in step.
                if (this.carrierFrequency == 2)
                {
                    // Only carrier code 2 selects this pair. Every other code, including the
                    // not-set -1, uses the next pair.
                    this.curPropCoef = 0.00003573999856598675;//タイプ：座金
                    this.curInteCoef = 0.00002927999958046712;
                }
                else
                {
                    this.curPropCoef = 0.000035730001400224864;//タイプ：ナット直結
                    this.curInteCoef = 0.000029270000595715828;
                }
            }
            else
            {
                // Here the proportional and integral coefficients do not depend on the carrier.
                // Only smpCurlpCoef does, and code 3 shares the default with code 0.
                this.curPropCoef = 0.00007578999793622643;//タイプ：座金
                this.curInteCoef = 0.80847901105880737300000;//[A]

                switch (this.carrierFrequency)
                {
                    case 0:
                        this.smpCurlpCoef = 0.00008328750118380412;         //[s]
                        break;
                    case 1:
                        this.smpCurlpCoef = 0.00004164375059190206;         //[s]
                        break;
                    case 2:
                        this.smpCurlpCoef = 0.00006248750287340954;         //[s]
                        break;
                    default:
                        this.smpCurlpCoef = 0.00008328750118380412;         //[s]
                        break;

                }
            }
        }

        /// <summary>
        /// サンプリングレート
        /// </summary>
        private void SetSamplingRate()
        {
            // FFTMeasure and FrequencyCalc divide by SamplingRate + 1, so these values give
            // divisors of 4, 2, 2 and 1, and 0 is a valid setting.
            switch (this.carrierFrequency)
            {
                case 0:
                    this.SamplingRate = 3;      //6000Hz
                    break;
                case 1:
                    this.SamplingRate = 1;      //12000Hz
                    break;
                case 2:
                    this.SamplingRate = 1;      //16000Hz
                    break;
                case 3:
                    this.SamplingRate = 0;      //24000Hz
                    break;
                default:
                    this.SamplingRate = 3;      //6000Hz
                    break;
            }
        }
    }
}
