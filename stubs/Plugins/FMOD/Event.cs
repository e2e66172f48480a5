// Stand-in for FMOD: a sound event instance, playing until stopped (no sound is made)
namespace FMOD
{
	public class Event
	{
		public bool IsPlaying { get; private set; } = true;

		public void stop()
		{
			this.IsPlaying = false;
		}
	}
}
