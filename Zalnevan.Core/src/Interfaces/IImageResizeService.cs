/*
 * Platform service that takes image bytes and returns resized image bytes.
 */
namespace Zalnevan.Core.Interfaces
{
    public interface IImageResizeService
    {
        byte[] ResizeImage(byte[] defaultStream);
    }
}
