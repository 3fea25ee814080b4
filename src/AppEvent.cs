/// <summary>
/// MessageKit ids of the gauge page's events (the same numbers the observers post and read).
/// </summary>
public static class AppEvent {

	public const int BEGIN_TEST = 1;
	public const int STATE_ANIMATE_TRANSITION = 2;
	public const int STATE_DEFAULT = 3;
	public const int HEADER_FRESH_STATE = 4;
	/// <summary>
	/// Carries the TestRunner that is about to run (MessageKit&lt;TestRunner&gt;).
	/// </summary>
	public const int TEST_STARTED = 10;
	/// <summary>
	/// Carries the JalvevanResult to share (MessageKit&lt;JalvevanResult&gt;).
	/// </summary>
	public const int GAUGE_SHARE = 20;
}
