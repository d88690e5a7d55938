// Stand-in for the LeanTweenType enum of the LeanTween tweening library: the loop types and the
// easing curves the game uses.
public enum LeanTweenType
{
	// Loop types: play once, restart from the start, or run back and forth.
	once,
	clamp,
	pingPong,

	// Easing curves.
	linear,
	easeInCubic,
	easeOutCubic,
	easeInOutCubic,
	easeOutQuad,
	easeInOutQuad,
	easeOutSine,
	easeOutCirc,
	easeOutBounce
}
