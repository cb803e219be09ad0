/*
 * Callback receiving the PictureSelectorValues choice made in a picture selector.
 */
using static Zalnevan.Core.Enums;

namespace Zalnevan.Droid.Interfaces
{
    public interface IPictureSelectorFragmentListener
    {
        void OnSelectedItem(PictureSelectorValues value);
    }

}
