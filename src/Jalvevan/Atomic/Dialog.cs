using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvevan.Atomic
{
    /// <summary>
    /// A message dialog with a title and a body; a click on it dismisses it.
    /// </summary>
    public class Dialog : MonoBehaviour, IPointerClickHandler
    {
        public TextMeshPro Title;
        public TextMeshPro Body;

        private Action onDismiss;

        public void SetTitle(string title)
        {
            Title.text = title;
        }

        public void SetBody(string body)
        {
            Body.text = body;
        }

        /// <summary>
        /// What a click does; the caller hides and destroys the dialog there.
        /// </summary>
        public void SetOnDismiss(Action onDismiss)
        {
            this.onDismiss = onDismiss;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Runs once, even if the click arrives again before the dialog is gone.
            Action action = onDismiss;
            onDismiss = null;
            if (action != null)
            {
                action();
            }
        }
    }
}
