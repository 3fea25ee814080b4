/*
 * Maps a speed to a gauge needle angle by linear interpolation between nine fixed marks, scaled by
 * a factor. It also instantiates a fresh gauge prefab.
 */
using UnityEngine;
using Assets.Jalvevan.Util;
using UnityEngine.Assertions;

namespace Jalvevan.Util
{
    public class Gauge
    {
        /// <summary>
        /// numbersBase keeps the unscaled marks, so repeated calls to UpdateGaugeScale do not
        /// compound.
        /// </summary>
        private static float[] numbersBase = { 0, 2, 5, 10, 20, 50, 150, 300, 500 };
        private static float[] numbers = { 0, 2, 5, 10, 20, 50, 150, 300, 500 };
        /// <summary>
        /// Angles fall as the speed rises, from 320 at the first mark down to 39.2 at the last.
        /// </summary>
        private static float[] angles = { 320, 320 - 39.6f, 320 - 73.8f, 320 - 106.2f, 320 - 141.5f, 320 - 175.5f, 320 - 207.5f, 320 - 246.4f, 320 - 280.8f };
        public static float[] getNumbers() {
            return numbers;
        }
        public static void UpdateGaugeScale(int scale) {
            for ( var i = 0; i < numbers.Length; i++)
            {
                numbers[i] = numbersBase[i] * scale;
            }
        }
        /// <summary>
        /// Example at scale 1: for 7, the first mark above it is 10, so the interpolation runs from
        /// 5 (246.2) to 10 (213.8), giving 233.24.
        /// </summary>
        public static float CalculateAngleFromMbps(float mbps)
        {
            if (mbps < 0)
            {
                return angles[0];
            }

            int index = 0;
            for (int i = 0; i < numbers.Length; i++)
            {
                if (numbers[i] > mbps)
                {
                    index = Mathf.Max(0, i - 1);
                    break;
                }
            }

            int nextIndex = Mathf.Min(8, index + 1);
            float x0 = numbers[index];
            float x1 = numbers[nextIndex];
            float y0 = angles[index];
            float y1 = angles[nextIndex];

            float x = mbps;
            // At or above the top mark no mark is greater, so the first segment is extrapolated
            // and the result is clamped to the last angle.
            return Mathf.Max(y0 + (x - x0) * (y1 - y0) / (x1 - x0), angles[8]);
        }

        /// <summary>
        /// Subtracts a random offset drawn with bounds of 20% and 10% of the current value.
        /// </summary>
        public static float DecreaseFloat(float currentValue)
        {
            float offSet = UnityEngine.Random.Range(currentValue * 0.2f, currentValue * 0.1f);
            currentValue -= offSet;
            return currentValue;
        }

        /// <summary>
        /// Hides the given gauge object, creates a new one from the GaugeComponent prefab under the
        /// same parent, localises it, and marks it as not the first display.
        /// </summary>
        public static void DisplayNewGauge(Transform transform, GameObject gameObject) {
            gameObject.SetActive(false);
            GameObject newGauge = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/GaugeComponent"));
            newGauge.transform.parent = transform.parent;
            TranslationUtil.updateLocalization(newGauge);
            newGauge.GetComponent<GaugeComponentAnim>().IsFirstTime = false;
        }
    }
}
