using UnityEngine.EventSystems;
using Prime31.MessageKit;
using Jalvevan;
using Jalvevan.Store.DataModel;
using Assets.Jalvevan.UI.Animation;

/// <summary>
/// Deletes the result shown on the detail page, announces it (message 25) and goes back.
/// </summary>
public class DeleteButton : ButtonBase, IPointerClickHandler {

	private JalvevanResult result;

	public void OnPointerClick( PointerEventData eventData ) {
		if ( result == null ) {
			return;
		}
		// Cleared first, so a second click before the page leaves does nothing.
		JalvevanResult deleted = result;
		result = null;
		GlobalTestConfiguration.Instance.GetResultPersistenceManager().DeleteResult( deleted );
		MessageKit<JalvevanResult>.post( 25, deleted );
		NavigationManager.Back();
	}

	public void SetResult( JalvevanResult result ) {
		this.result = result;
	}
}
