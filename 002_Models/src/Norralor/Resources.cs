/*
 * Holds app-wide colors and fonts as static settable properties, and the static constructor fills
 * in the colors before first use. The font properties are not assigned here and keep their default
 * until other code sets them.
 */
using System.Runtime.CompilerServices;
using Cymetra;
using Cymetra.UI;


namespace Norralor
{
    public static class Resources
    {
        public static Color ColorStatus {get;set;}
        public static Color ColorCaption { get; set; }
        public static Color ColorLink { get; set; }

        public static Color ColorHomeOverlay { get; set; }
        public static Color ColorWidgetBackground { get; set; }
        public static Font FontSelector { get; set; }
        public static Font FontSelectorSelected { get; set; }
        public static Color ColorSelectorBackground { get; set; }

        public static Font FontMenuTitle { get; set; }
        public static Font FontMenuHeading { get; set; }
        public static Font FontMenuPrice { get; set; }
        public static Font FontMenuDescription { get; set; }
        public static Color ColorMenuTitle { get; set; }
        public static Color ColorMenuPrice { get; set; }
        public static Color ColorMenuDescription { get; set; }
        public static Color ColorMenuBackground { get; set; }


        public static Color ColorBackground { get; set; }
        public static Color ColorTitle { get; set; }
        public static Color ColorText { get; set; }



        /// <summary>
        /// Runs once, before the first access to any member, so later assignments by other code
        /// override these defaults.
        /// </summary>
        static Resources()
        {
            ColorCaption = Color.DarkGray;
            ColorStatus = Color.DarkGray;
            // The link and menu title colors use the same RGB triple.
            ColorLink = Color.FromRGB(33, 67, 141);
            ColorHomeOverlay = Color.FromRGBA(0f, 0f, 0f, 0f);
            ColorWidgetBackground = Color.FromRGBA(0, 0, 0, 0.2f);            
            ColorSelectorBackground = Color.FromRGBA(230, 36, 73, 154);

            ColorMenuTitle = Color.FromRGB(33, 67, 141);
            ColorMenuPrice = Color.FromRGBA(0, 0, 0, 1f);
            ColorMenuDescription = Color.FromRGBA(0.3f, 0.3f, 0.3f, 1f);
            ColorMenuBackground = Color.White;
            // This call passes float channel values, while ColorLink passes integers; both
            // overload forms are used in this constructor.
            ColorBackground = Color.FromRGB(0.8f, 0.8f, 0.8f);
            ColorTitle = Color.Black;
            ColorText = Color.Black;
        }




    }
}
