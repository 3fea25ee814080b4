/*
 * Hides the root, shows a dialog explaining the gauge scale multiplier, and on dismiss destroys
 * the dialog and reactivates the root.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Jalvevan.Util;
using Jalvevan.Atomic;
using Assets.Jalvevan.Util;

public class GaugeScaleHelpLink : MonoBehaviour, IPointerClickHandler {

	public void OnPointerClick( PointerEventData eventData ) {
		transform.root.gameObject.SetActive( false );
		GameObject dlg = Instantiate( Resources.Load<GameObject>( "Prefabs/Dialog" ) );
		dlg.transform.position = new Vector3( 0, 10, -10 );

		Dialog dialog = dlg.GetComponentInChildren<Dialog>();
		dialog.SetTitle( "Gauge Scale Multiplier" );
		// The worked example in the text: 20 × 500 Mbps base = 10000 Mbps maximum.
		dialog.SetBody( "Multiplies the base gauge scale with this number. \n\nSo to set the gauge to max 10000Mbs, multiplier should be set to 20 (20 * 500Mbs)" );
		TranslationUtil.updateLocalization( dlg );
		dialog.SetOnDismiss( () => {
			dlg.SetActive( false );
			UnityEngine.Object.Destroy( dlg );
			gameObject.transform.root.gameObject.SetActive( true );
		} );
	}
}
