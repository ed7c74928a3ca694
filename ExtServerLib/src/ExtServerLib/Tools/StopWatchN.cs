/*
 * Measures elapsed milliseconds from a Stopwatch that is started at construction and left running.
 * It keeps the tick at which timing began and the tick of the last reading. A diStart of zero
 * means timing has not begun, so the first mGetTime or mGetTimeAndStart after construction or
 * mReset starts timing and returns 0.
 */
namespace ExtServerLib.Tools
{
    public class StopWatchN
    {
        #region メンバ変数定義
        System.Diagnostics.Stopwatch sw;
        long diFreq;
        long diStart;
        long diFinish;
        #endregion

        #region コンストラクタ・デストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StopWatchN()
        {
            sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            diFreq = 0;
            diStart = 0;
            diFinish = 0;
        }
        #endregion

        #region メソッド定義
        /// <summary>
        /// 時間計測を開始状態に戻す
        /// </summary>
        public void mReset()
        {
            diFreq = 0;
            diStart = 0;
            diFinish = 0;
        }
        /// <summary>
        /// 時間計測を開始する
        /// </summary>
        public void mStart()
        {
            // Frequency is the number of Stopwatch ticks per second, needed to turn tick
            // differences into time.
            diFreq = System.Diagnostics.Stopwatch.Frequency;
            diStart = sw.ElapsedTicks;
        }
        /// <summary>
        /// 経過時間を取得する
        /// </summary>
        /// <returns>経過時間(ミリ秒)</returns>
        public float mGetTime()
        {
            if (diStart == 0)
            {
                mStart();
                return 0;
            }

            diFinish = sw.ElapsedTicks;
            // Ticks become milliseconds by dividing by the frequency and multiplying by 1000; with
            // a frequency of 10,000,000, a gap of 25,000 ticks reads 2.5. A negative result
            // restarts timing from the current tick and reads 0.
            float f = (float)((double)(diFinish - diStart) / diFreq * 1000);
            if (f < 0)
            {
                diStart = diFinish;
                f = 0;
            }
            return f;

        }
        /// <summary>
        /// 経過時間を取得して時間計測を開始する
        /// </summary>
        /// <returns>経過時間(ミリ秒)</returns>
        public float mGetTimeAndStart()
        {
            if (diStart == 0)
            {
                mStart();
                return 0;
            }
            
            diFinish = sw.ElapsedTicks;
            float f = (float)((double)(diFinish - diStart) / diFreq * 1000);
            if(f < 0)
            {
                diStart = diFinish;
                f = 0;
            }
            else
            {
                // The start moves to this reading, so successive calls return lap times rather
                // than totals.
                diStart = diFinish;
            }
            return f;
            
        }
        /// <summary>
        /// クロック周波数を返す
        /// </summary>
        /// <returns>クロック周波数</returns>
        public long mGetFreq()
        {
            // Read directly from Stopwatch rather than from diFreq, so it holds the real frequency
            // even before timing starts.
            return System.Diagnostics.Stopwatch.Frequency;
        }
        /// <summary>
        /// 計測開始クロック時間を返す
        /// </summary>
        /// <returns>計測開始クロック時間</returns>
        public long mGetStart()
        {
            return this.diStart;
        }
        /// <summary>
        /// 最終クロック時間を返す
        /// </summary>
        /// <returns>最終クロック時間</returns>
        public long mGetFinish()
        {
            return this.diFinish;
        }
        #endregion
    }
}
