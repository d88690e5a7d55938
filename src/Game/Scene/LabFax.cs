/*
 * On initialization, looks up the lab's phone-ring audio track and keeps it in a static field.
 */
using ObleNia;

namespace Game.Scene
{
    public class LabFax : HoLocation
    {
        public static ObleNia.Audio.ITrack trackPhoneRing;

        protected override void _onInit()
        {
            base._onInit();
            trackPhoneRing = ObleNia.Audio.SoundPlayer.Instance.GetTrack("c13_lab:phone_ring");           
        }
    }
}
