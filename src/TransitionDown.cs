/*
 * Animates one result panel on the gauge screen for the test event in SelectedEvent. Message
 * observers drive the layout: the transition event slides the panel down by Delta and fades it to
 * half alpha, the fresh header state hides it and moves it back up, and BEGIN_TEST resets it. When
 * a test starts, start and end handlers are added to the runner. Those handlers only set the
 * volatile fields, and Update applies them by fading in and writing the formatted reading.
 * fadeMoveDown, reset and Update rely on the child arrays collected in Start.
 */
using UnityEngine;
using System;
using Jalvevan;
using Jalvevan.SharedSuite;
using Jalvevan.SharedSuite.Generated;
using TMPro;
using System.Collections.Generic;
using Prime31.MessageKit;
using Prime31.ZestKit;

public class TransitionDown : MonoBehaviour {

	public TextMeshPro NumbersValue;
	public ProgressListener.TestEvent SelectedEvent;
	public float Duration = 0.3f;
	/// <summary>
	/// This is the distance in world units used for both the move down and the move back up.
	/// </summary>
	public float Delta = 6.3f;
	public Color IconColor = UnityEngine.Color.white;
	/// <summary>
	/// Records whether the panel is in the lowered position, so each move happens at most once per
	/// state.
	/// </summary>
	public bool movedDownAlready = false;


	private TextMeshPro value = null;
	private TextMeshPro[] texts;
	private SpriteRenderer[] renderers;
	/// <summary>
	/// Holds the fade-ins started in Update, so reset can stop them.
	/// </summary>
	private List<ITweenable> tweens = new List<ITweenable>();
	volatile bool isStarted = false;

	/// <summary>
	/// -1 means no pending value. Update shows any non-negative value and then puts this back to
	/// -1.
	/// </summary>
	volatile float currentValue = -1;

	#region MessageKit

	void OnEnable() {
		MessageKit.addObserver( AppEvent.BEGIN_TEST, reset );
		MessageKit.addObserver( AppEvent.HEADER_FRESH_STATE, headerFreshState );
		MessageKit.addObserver( AppEvent.STATE_ANIMATE_TRANSITION, fadeMoveDown );

		// Handlers are added to the runner passed with each TEST_STARTED message.
		MessageKit<TestRunner>.addObserver( AppEvent.TEST_STARTED, addHandlers );
	}
	private void addHandlers( TestRunner runner ) {
		runner.addEndHandler( endedHandler );
		runner.addStartHandler( startedHandler );
	}

	#endregion

	//hides without changing position
	public void hide() {
		reset();

		if ( texts == null ) {
			return;
		}
		foreach ( TextMeshPro text in texts ) {
			// Only the numbers text returns to the placeholder.
			if ( text.Equals( NumbersValue ) ) {
				text.text = "...";
			}
			ZestKit.instance.stopAllTweensWithTarget( text );
			// The near-zero duration makes the fade effectively instant while still going through
			// the tween system.
			text.FadeOut( 0.0001f ).start();
		}

		foreach ( SpriteRenderer renderer in renderers ) {
			ZestKit.instance.stopAllTweensWithTarget( renderer );
			renderer.FadeOut( 0.0001f ).start();
		}
	}


	public void moveUp() {
		if ( !movedDownAlready ) {
			return;
		}
		movedDownAlready = false;
		// Running tweens on the object are stopped first, so a move down still in progress cannot
		// fight the instant move up.
		ZestKit.instance.stopAllTweensWithTarget( gameObject, true );
		gameObject.MoveUp( Delta, 0.0001f ).start();

	}

	public void headerFreshState() {
		hide();
		moveUp();
	}

	public void fadeMoveDown() {
		if ( !movedDownAlready ) {
			gameObject.MoveDown( Delta, Duration ).start();

			foreach ( TextMeshPro text in texts ) {
				text.FadeInHalf( Duration ).start();
			}

			foreach ( SpriteRenderer renderer in renderers ) {
				renderer.FadeInHalf( Duration ).start();
			}
			movedDownAlready = true;
		}
	}

	void startedHandler( ProgressListener.TestEvent evt, Suite suite ) {
		if ( SelectedEvent == evt ) {
			isStarted = true;
		}
	}

	void endedHandler( ProgressListener.TestEvent evt, Suite suite, Reading reading, Jalvevan.Server.Config.Generated.settingsConfig config ) {
		if ( SelectedEvent == evt ) {
			// Latency readings are taken in milliseconds and every other event in megabits per
			// second.
			if ( evt == ProgressListener.TestEvent.Latency ) {
				currentValue = reading.AsLatencyMS();
			} else {
				currentValue = reading.AsSpeedMbps();
			}
		}
	}

	void Start() {
		texts = gameObject.GetComponentsInChildren<TextMeshPro>();
		renderers = gameObject.GetComponentsInChildren<SpriteRenderer>();

		foreach ( TextMeshPro text in texts ) {
			// The panel starts fully transparent, with the value text showing the placeholder.
			text.alpha = 0;
			if ( text.Equals( NumbersValue ) ) {
				value = text;
				text.text = "...";
			}
		}
		foreach ( SpriteRenderer renderer in renderers ) {
			var color = UnityEngine.Color.white;
			color.a = 0;
			renderer.color = color;
		}
	}

	void reset() {
		// Only a lowered panel is reset: back to half alpha with the placeholder, the state
		// fadeMoveDown leaves.
		if ( movedDownAlready ) {
			foreach ( ITweenable tween in tweens ) {
				tween.stop( false, false );
			}
			foreach ( TextMeshPro text in texts ) {
				text.alpha = 0.5f;
				if ( text.Equals( NumbersValue ) ) {
					text.text = "...";
				}
			}
			foreach ( SpriteRenderer renderer in renderers ) {
				var color = UnityEngine.Color.white;
				color.a = 0.5f;
				renderer.color = color;
			}
			tweens.Clear();
		}
	}

	void Update() {
		if ( isStarted ) {
			foreach ( TextMeshPro text in texts ) {
				var fader = text.FadeIn( Duration );
				tweens.Add( fader );
				fader.start();
			}

			foreach ( SpriteRenderer renderer in renderers ) {
				// This overwrites the public IconColor's alpha, so each icon is set to half alpha
				// before it fades in.
				IconColor.a = 0.50f;
				renderer.color = IconColor;
				var fader = renderer.FadeIn( Duration );
				tweens.Add( fader );
				fader.start();
			}
			isStarted = false;
		}

		// For example, latency 23.6 shows "24" and speed 94.237 shows "94.24".
		if ( currentValue >= 0 ) {
			if ( SelectedEvent == ProgressListener.TestEvent.Latency ) {
				value.text = currentValue.ToString( "0" );
			} else {
				value.text = currentValue.ToString( "0.00" );
			}
			currentValue = -1;
		}
	}

	/// <summary>
	/// Setting both fields makes the next Update fade the panel in and show this value, just as a
	/// test event would.
	/// </summary>
	public void SetValue( float value ) {
		currentValue = value;
		isStarted = true;
	}

	private void OnDisable() {
		MessageKit.removeObserver( AppEvent.BEGIN_TEST, reset );
		MessageKit.removeObserver( AppEvent.HEADER_FRESH_STATE, headerFreshState );
		MessageKit.removeObserver( AppEvent.STATE_ANIMATE_TRANSITION, fadeMoveDown );
		MessageKit<TestRunner>.removeObserver( AppEvent.TEST_STARTED, addHandlers );
	}

}
