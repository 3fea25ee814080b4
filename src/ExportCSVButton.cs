using UnityEngine.EventSystems;
using Prime31.MessageKit;

/// <summary>
/// Results page button: asks the CSV handler (message 21) to save the stored results.
/// </summary>
public class ExportCSVButton : ButtonBase, IPointerClickHandler {

	public void OnPointerClick( PointerEventData eventData ) {
		MessageKit.post( 21 );
	}
}
