/*
 * Opens the debug settings page when clicked. Start deactivates the object, so it stays hidden
 * until other code activates it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using Assets.Jalvevan.UI.Animation;

public class DebugSettingsLink : MonoBehaviour, IPointerClickHandler {

    TMP_Text settingsTextMesh;

    public void OnPointerClick( PointerEventData eventData ) {
        NavigationManager.TransitionTo( Pages.DebugSettings );
    }

    public void Start() {
        settingsTextMesh = gameObject.GetComponent<TMP_Text>();
        gameObject.SetActive( false );
    }
}
