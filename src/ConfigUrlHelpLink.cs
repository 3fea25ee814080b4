/*
 * A click hides the whole root hierarchy and shows a help dialog about custom configuration URLs.
 * Dismissing the dialog deactivates it, destroys it and reactivates the root.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Jalvevan.Util;
using Jalvevan.Atomic;
using Assets.Jalvevan.Util;

public class ConfigUrlHelpLink : MonoBehaviour, IPointerClickHandler {

    public void OnPointerClick( PointerEventData eventData ) {
        transform.root.gameObject.SetActive( false );
        GameObject dlg = Instantiate( Resources.Load<GameObject>( "Prefabs/Dialog" ) );
        dlg.transform.position = new Vector3( 0, 10, -10 );

        Dialog dialog = dlg.GetComponentInChildren<Dialog>();
        dialog.SetTitle( "Custom Config Url" );
        dialog.SetBody( "Url can be local or remote. e.g. file:///c:/users/foo/downloads/win.xml or http://localhost/win.xml" );
        TranslationUtil.updateLocalization( dlg );
        // The callback is the only thing here that turns the root back on, so a dialog that is
        // never dismissed leaves the root hidden.
        dialog.SetOnDismiss( () => {
            dlg.SetActive( false );
            UnityEngine.Object.Destroy( dlg );
            gameObject.transform.root.gameObject.SetActive( true );
        } );
    }
}
