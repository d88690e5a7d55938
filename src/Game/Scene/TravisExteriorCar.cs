/*
 * Caches the car alarm track in a static field after base location initialisation.
 */
using ObleNia.Scene;
using ObleNia.Audio;

namespace Game.Scene
{
	public class TravisExteriorCar : GameLocation
	{
		public static ITrack trackCarAlarm;
		
		protected override void _onInit ()
		{
			base._onInit ();

			trackCarAlarm = SoundPlayer.Instance.GetTrack("c07_travis_exterior:car_alarm");
		}
	}
}
