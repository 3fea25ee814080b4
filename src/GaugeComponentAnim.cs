using UnityEngine;
using UnityEngine.EventSystems;
using System.Threading.Tasks;
using Jalvevan.SharedSuite;
using Jalvevan.SharedSuite.Generated;
using Jalvevan.Server.Config.Generated;
using Jalvevan.Util;
using Prime31.MessageKit;
using Prime31.ZestKit;

/// <summary>
/// The gauge: a click starts a test, which runs off the main thread. The runner's handlers only
/// set the volatile fields below; Update turns the needle and, at the end or on an error, puts the
/// page back in its default state.
/// </summary>
public class GaugeComponentAnim : MonoBehaviour, IPointerClickHandler {

	/// <summary>
	/// False on the gauges that DisplayNewGauge creates after a test.
	/// </summary>
	public bool IsFirstTime = true;
	public BuildCircleMesh Circle;
	public float Duration = 0.2f;

	/// <summary>
	/// True from the click until the test thread ends; clicks meanwhile are ignored.
	/// </summary>
	volatile bool isRunning = false;
	volatile bool hasEnded = false;
	volatile bool hasFailed = false;
	bool failureShown = false;

	/// <summary>
	/// -1 means no pending speed; Update shows the latest one, once, then resets it.
	/// </summary>
	volatile float currentMbps = -1;

	void Start() {
		if ( Circle == null ) {
			Circle = GetComponentInChildren<BuildCircleMesh>();
		}
	}

	public void OnPointerClick( PointerEventData eventData ) {
		if ( isRunning ) {
			return;
		}
		isRunning = true;
		hasEnded = false;
		hasFailed = false;
		failureShown = false;
		currentMbps = -1;

		MessageKit.post( AppEvent.BEGIN_TEST );
		MessageKit.post( AppEvent.STATE_ANIMATE_TRANSITION );
		Task.Run( ( System.Action )runTest );
	}

	/// <summary>
	/// Runs on a background thread: both the server choice and the test block.
	/// </summary>
	void runTest() {
		try {
			TestRunner runner = new TestRunner();
			if ( runner.Server == null ) {
				Debug.Log( "No server found for the test" );
				hasFailed = true;
				return;
			}
			runner.addProgressHandler( progressHandler );
			runner.addEndHandler( endedHandler );
			runner.addErrorHandler( erroredHandler );
			MessageKit<TestRunner>.post( AppEvent.TEST_STARTED, runner );
			runner.Run();
		} catch ( System.Exception e ) {
			Debug.Log( e );
			hasFailed = true;
		} finally {
			isRunning = false;
		}
	}

	void progressHandler( ProgressListener.TestEvent evt, Suite suite, Reading reading ) {
		if ( evt != ProgressListener.TestEvent.Latency ) {
			currentMbps = reading.AsSpeedMbps();
		}
	}

	void endedHandler( ProgressListener.TestEvent evt, Suite suite, Reading reading, settingsConfig config ) {
		if ( evt == ProgressListener.TestEvent.Upload ) {
			hasEnded = true;
		}
	}

	void erroredHandler( ProgressListener.TestEvent evt, Suite suite, JalvevanEngineException ex ) {
		hasFailed = true;
	}

	void Update() {
		if ( hasFailed ) {
			// Shown once per test; a later end of the same test is ignored.
			if ( !failureShown ) {
				failureShown = true;
				currentMbps = -1;
				turnTo( 0 );
				MessageKit.post( AppEvent.HEADER_FRESH_STATE );
				MessageKit.post( AppEvent.STATE_DEFAULT );
			}
			return;
		}

		if ( currentMbps >= 0 ) {
			turnTo( currentMbps );
			currentMbps = -1;
		}

		if ( hasEnded ) {
			hasEnded = false;
			MessageKit.post( AppEvent.STATE_DEFAULT );
			Gauge.DisplayNewGauge( transform, gameObject );
		}
	}

	void turnTo( float mbps ) {
		if ( Circle == null ) {
			return;
		}
		ZestKit.instance.stopAllTweensWithTarget( Circle );
		new FloatTween( new CircleAngleTweenTarget( Circle ), Gauge.CalculateAngleFromMbps( mbps ), Duration ).start();
	}
}
