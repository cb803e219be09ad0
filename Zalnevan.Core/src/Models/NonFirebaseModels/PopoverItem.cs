/*
 * Popover entry holding display text, an icon name and an integer type, all set once through the
 * constructor and read-only afterwards.
 */
using System;

namespace Zalnevan.Core.Models.NonFirebaseModels
{
    public class PopoverItem
    {
        public string Text { get; private set; }

        public string IconName { get; private set; }

        public int Type { get; private set; }

        public PopoverItem(string t, string ic, int ty)
        {
            Text = t;
            IconName = ic;
            Type = ty;
        }
    }
}
