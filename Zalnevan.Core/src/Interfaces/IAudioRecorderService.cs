/*
 * Platform audio recording: start and end a recording, then obtain it as a Document.
 */
using Zalnevan.Core.Models;

namespace Zalnevan.Core.Interfaces
{
    public interface IAudioRecorderService
    {
        void Initialize();

        void EraseAudios();

        void StartRecord();

        void EndRecord();

        Document ObtainRecord();
    }
}
