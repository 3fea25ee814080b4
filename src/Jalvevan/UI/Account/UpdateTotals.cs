/*
 * When enabled, shows the stored test count and the highest and average values from the result
 * summary.
 */
using Jalvevan.Store;
using TMPro;
using UnityEngine;
using static Jalvevan.GlobalTestConfiguration;

namespace Jalvevan.UI.Account {
    public class UpdateTotals : MonoBehaviour {
        public TextMeshPro Total;
        public TextMeshPro Highest;
        public TextMeshPro Average;
        void OnEnable() {
            if (Instance.GetResultPersistenceManager() != null)
            {
                ResultPersistenceManager.Summary sum = Instance.GetResultPersistenceManager().GetSummary();
                Total.text = sum.Count.ToString();
                // The value is multiplied by 8 and divided by 1,000,000, then shown with two
                // decimals; for example, 12,500,000 becomes "100.00".
                Highest.text = (8f * sum.Highest / 1000000f).ToString("0.00");
                Average.text = (8f * sum.Average / 1000000f).ToString("0.00");
            }
        }
    }
}
