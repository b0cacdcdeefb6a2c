/*
 * Loads a typeface from the app's assets by file name.
 */
using Android.Content;
using Android.Graphics;

namespace Frontend.Helpers
{
    public static class FontsLoader
    {
        public static Typeface LoadTypeface(Context context, string fontName) => Typeface.CreateFromAsset(context.Assets, fontName);
    }
}
