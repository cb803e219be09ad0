/*
 * Platform service that captures a photo asynchronously with MAUI MediaPickerOptions and returns
 * its bytes.
 */
using System.Threading.Tasks;
using Microsoft.Maui.Media;

namespace Zalnevan.Core.Interfaces
{
    public interface ICameraFixService
    {
        public Task<byte[]> CapturePhotoAsync(MediaPickerOptions options = default);
    }
}
