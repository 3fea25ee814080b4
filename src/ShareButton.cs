/*
 * Posts the result stored by SetResult on GAUGE_SHARE when clicked; clicks do nothing until a
 * result is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Prime31.MessageKit;
using Jalvevan.Store.DataModel;

public class ShareButton : ButtonBase, IPointerClickHandler {

	private JalvevanResult result;

	public void OnPointerClick( PointerEventData eventData ) {
		if ( result != null ) {
			MessageKit<JalvevanResult>.post( AppEvent.GAUGE_SHARE, result );
		}
	}

	public void SetResult( JalvevanResult result ) {
		this.result = result;
	}
}
