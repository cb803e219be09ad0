/*
 * Picks the done submission icon for true and the pending one for false when a boolean is bound to
 * an image resource.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Zalnevan.Droid.AndroidConverters
{
    public sealed class SubmitBindingConverter : MvxValueConverter<bool, int>
    {
        protected override int Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return value
				? Resource.Drawable.ic_submission_done
				: Resource.Drawable.ic_submission_pending;
        }
    }
}
