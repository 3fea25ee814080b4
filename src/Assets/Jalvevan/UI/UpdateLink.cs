/*
 * Sets its own GameObject active when Unity calls Awake on it.
 */
using UnityEngine;

namespace Assets.Jalvevan.UI
{
	public class UpdateLink : MonoBehaviour
	{
        void Awake()
        {
            gameObject.SetActive(true);
        }
    }
}
