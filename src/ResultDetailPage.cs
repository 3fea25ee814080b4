/*
 * Shows the details of one stored test result. Awake localizes the page, registers it with
 * navigation and adds a transition callback. That callback fills every field when a transition
 * targets this page with a result, and passes the same result to the child share and delete
 * buttons. OnEnable logs an analytics event. OnDisable removes the secondary-server rows and
 * restores the layout, so the next result starts from the base layout.
 */
using UnityEngine;
using Assets.Jalvevan.UI.Animation;
using Jalvevan.Store.DataModel;
using TMPro;
using UnityEngine.UI;
using Jalvevan;
using Jalvevan.Analytics;
using System.Collections.Generic;

public class ResultDetailPage : BasePage {

	public TextMeshProUGUI Latency;
	public TextMeshProUGUI Download;
	public TextMeshProUGUI Upload;
	public TextMeshProUGUI Jitter;
	public GameObject PacketlossIcon;
	public GameObject PacketlossQuestionIcon;
	public GameObject PacketlossPercentage;
	public TextMeshProUGUI Packetloss;
	public TextMeshProUGUI DataUpload;
	public TextMeshProUGUI DataDownload;

	public TextMeshProUGUI ServerName;
	public TextMeshProUGUI ServerLocation;
	public TextMeshProUGUI ClientName;
	public Image wifi;
	public Image ethernet;
	public Image cellular;

	public TextMeshProUGUI Location;
	public TextMeshProUGUI ExternalIp;
	public TextMeshProUGUI InternalIp;
	public GameObject AdditionalServersSection;
	public GameObject AdditionalServersRoot;
	public GameObject AdditionalServerPrefab;
	public GameObject ProviderLocationRoot;


	void Awake() {
		Localize();
		NavigationManager.AddPage( Assets.Jalvevan.UI.Animation.Pages.ResultDetail, gameObject, false );
		// The callback fires for every transition, so onTransition has to filter by target page
		// itself.
		NavigationManager.AddTransitionCallback( onTransition );
	}

	void OnEnable() {
		AnalyticsFactory.addEvent( "openScreen",
			new Dictionary<string, string>() {
				{ "screenName", "resultDetails" }
			}
		);
	}

	void onTransition( string previous, string next, object res ) {
		// Transitions to other pages, or transitions without a payload, leave the view unchanged.
		if ( res == null || next != Assets.Jalvevan.UI.Animation.Pages.ResultDetail ) {
			return;
		}
		// The payload is expected to be a JalvevanResult.
		JalvevanResult result = res as JalvevanResult;

		GetComponentInChildren<ShareButton>().SetResult( result );
		GetComponentInChildren<DeleteButton>().SetResult( result );

		Latency.text = result.LatencyMS.ToString( "0" );
		Download.text = result.DownloadMbps.ToString( "0.00" );
		// In this custom format the trailing text is literal, so 12.34 renders as "12.3 MB".
		DataDownload.text = result.DownloadMB.ToString( "0.0 MB" );
		Upload.text = result.UploadMbps.ToString( "0.00" );
		DataUpload.text = result.UploadMB.ToString( "0.0 MB" );
		Jitter.text = result.JitterMS.ToString( "0" );
		// Exactly 100 is treated as no packet loss data: the text becomes an ellipsis and the
		// question icon replaces the percentage.
		if ( result.PacketlossPercentage == 100.0f ) {
			Packetloss.text = "...";
			packetLossDisplay( false );
		} else {
			// Negative values are clamped, so -1 shows "0.0".
			Packetloss.text = Mathf.Max( 0.0f, result.PacketlossPercentage ).ToString( "0.0" );
			packetLossDisplay( true );
		}

		ServerName.text = result.Sponsor;
		ServerLocation.text = result.ServerName;
		ClientName.text = result.ClientName;
		// All icons are cleared before one is chosen. Any type other than Wifi or Ethernet shows
		// the cellular icon.
		wifi.gameObject.SetActive( false );
		ethernet.gameObject.SetActive( false );
		cellular.gameObject.SetActive( false );
		switch ( result.connectionType ) {
			case NetworkConnectionType.ConnectionType.Wifi:
				wifi.gameObject.SetActive( true );
				break;
			case NetworkConnectionType.ConnectionType.Ethernet:
				ethernet.gameObject.SetActive( true );
				break;
			default:
				cellular.gameObject.SetActive( true );
				break;
		}

		// F3 keeps three decimals, so a latitude of 51.50735 prints as "Lat 51.507".
		Location.text = string.Format( "Lat {0:F3} Lon {1:F3}", result.Latitude, result.Longitude );

		ExternalIp.text = result.ExternalIp;
		InternalIp.text = result.InternalIp;

		if( result.DownloadSecondaryServers != null && result.DownloadSecondaryServers.Length > 0 ) {
			AdditionalServersSection.SetActive( true );
			// The provider and location block moves 6 units lower per secondary server, so 3
			// servers put it at y -18. With none it sits at y 6.
			ProviderLocationRoot.transform.position = new Vector3(ProviderLocationRoot.transform.position.x, -1f * ( result.DownloadSecondaryServers.Length * 6 ), ProviderLocationRoot.transform.position.z);
			for( int i = 0; i < result.DownloadSecondaryServers.Length; i++ ) {
				SecondaryServer secondaryServer = result.DownloadSecondaryServers[ i ];
				GameObject newServer = Instantiate( AdditionalServerPrefab, AdditionalServersRoot.transform );
				// Rows start 3 units below the prefab position and step 6 apart: offsets -3, -9
				// and -15 for i = 0, 1 and 2.
				newServer.transform.position = newServer.transform.position - new Vector3( 0f, 6f * i + 3f, 0 );
				TextMeshProUGUI[] details = newServer.GetComponentsInChildren<TextMeshProUGUI>();
				foreach( TextMeshProUGUI detail in details ) {
					// A text child named "Name" gets the sponsor; every other text child gets the
					// server name.
					if( detail.name == "Name" ) {
						detail.text = secondaryServer.getSponsor();
					} else {
						detail.text = secondaryServer.getServerName();
					}

				}
			}
		} else {
			ProviderLocationRoot.transform.position = new Vector3( ProviderLocationRoot.transform.position.x, 6, ProviderLocationRoot.transform.position.z );
		}

	}

	void resetView() {
		// Cleanup runs only if the section was shown. Destroying the rows here stops them piling
		// up under the next result's rows.
		if ( AdditionalServersSection.activeSelf ) {
			AdditionalServersSection.SetActive( false );
			ProviderLocationRoot.transform.position = new Vector3( ProviderLocationRoot.transform.position.x, 6, ProviderLocationRoot.transform.position.z );
			foreach ( Transform transform in AdditionalServersRoot.transform ) {
				Destroy( transform.gameObject );
			}
		}
	}

	void OnDisable() {
		resetView();
	}

	/// <summary>
	/// The question icon always has the opposite state to the packet loss icon and percentage.
	/// </summary>
	void packetLossDisplay( bool enabled ) {
		PacketlossIcon.SetActive( enabled );
		PacketlossQuestionIcon.SetActive( !enabled );
		PacketlossPercentage.SetActive( enabled );
	}
}
