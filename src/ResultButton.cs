/*
 * Navigates to the results page when clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Jalvevan.UI.Animation;

public class ResultButton : ButtonBase, IPointerClickHandler {

	public void OnPointerClick( PointerEventData eventData ) {
		NavigationManager.TransitionTo( Pages.Results );
	}
}
