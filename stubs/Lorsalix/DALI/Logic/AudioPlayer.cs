// Stand-in for the maker's application library (Lorsalix.App): the sound that tells the
// installer a step of the address sorting is done.
namespace Lorsalix.App.DALI.Logic
{
    public interface IAudioPlayer
    {
        void Play();
    }

    /// <summary>
    /// Plays the system beep.
    /// </summary>
    public class AudioPlayer : IAudioPlayer
    {
        public void Play()
        {
            System.Media.SystemSounds.Beep.Play();
        }
    }
}
