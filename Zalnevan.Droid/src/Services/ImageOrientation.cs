/*
 * Orientation cases with implicit values from Undefined = 0 through Rotate270 = 8, so Normal is 1.
 */
namespace Zalnevan.Droid.Services
{
    public enum ImageOrientation
    {
        Undefined,
        Normal,
        FlipHorizontal,
        Rotate180,
        FlipVertical,
        Transpose,
        Rotate90,
        Transverse,
        Rotate270,
    }
}
