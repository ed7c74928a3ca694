/*
 * Hands out a running count per call from one instance field, starting at 1.
 */
namespace ExtMediaServerLib
{
    public class ExtFileDataTimestampCreator
    {
        private long diCurrentCount;

        public ExtFileDataTimestampCreator()
        {
            diCurrentCount = 0;
        }

        /// <summary>
        /// カウント値を求めて戻す
        /// </summary>
        /// <returns></returns>
        public long GetCount()
        {
            diCurrentCount++;
            // At long.MaxValue the count resets and 0 is returned, so the increment never
            // overflows.
            if (diCurrentCount == long.MaxValue)
            {
                diCurrentCount = 0;
            }
            return diCurrentCount;
        }
    }
}
