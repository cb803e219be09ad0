/*
 * Platform service that plays audio through a single parameterless call.
 */
namespace Zalnevan.Core.Interfaces
{
    public interface IAudioPlayerService
    {
        void PlayAudio();
    }
}
