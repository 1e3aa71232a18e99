/*
 * Shared palette of System.Drawing colours for task and inspection states, priorities, carriageway
 * direction, map start and end points, and general UI text. Each value uses the three-component
 * FromArgb, so each is fully opaque. Several names share one value: TaskNotStarted,
 * InspectionInProgress, Blue and ColourNotStarted are all 0,122,255. Changing one of them leaves
 * the others as they are.
 */
using System.Drawing;

namespace NormeTix
{
    /// <summary>
    /// Being abstract with a protected constructor, the class cannot be created directly, so the
    /// colours are read through the type name.
    /// </summary>
    public abstract class Colour
    {
        public static readonly Color TaskNotStarted = Color.FromArgb(0, 122, 255);
        public static readonly Color TaskInProgress = Color.FromArgb(214, 106, 0);
        public static readonly Color TaskComplete = Color.FromArgb(0, 174, 0);

        public static readonly Color InspectionInProgress = Color.FromArgb(0, 122, 255);
        public static readonly Color InspectionPaused = Color.FromArgb(214, 106, 0);
        public static readonly Color InspectionComplete = Color.FromArgb(0, 174, 0);
        public static readonly Color InspectionScheduled = Color.FromArgb(139, 139, 139);

        public static readonly Color NormeTixGreen = Color.FromArgb(0, 162, 142);
        /// <summary>
        /// This has the same value as DisabledText.
        /// </summary>
        public static readonly Color Unchecked = Color.FromArgb(128, 128, 128); //DISABLED

        public static readonly Color MapButtonSelectedBackground = Color.FromArgb(49, 88, 166);

        //Native values
        public static readonly Color Black = Color.FromArgb(0, 0, 0);
        public static readonly Color DisabledText = Color.FromArgb(128, 128, 128); //MetroDark.Gray
        public static readonly Color HighlightText = Color.FromArgb(0, 122, 111); //PrimaryColourDark
        public static readonly Color HighlightTab = Color.FromArgb(255, 201, 82); //SecondaryColourDark
        public static readonly Color White = Color.FromArgb(255, 255, 255); //MetroLight.White
        public static readonly Color Blue = Color.FromArgb(0, 122, 255); //Telenav.Blue
        public static readonly Color Orange = Color.FromArgb(249, 182, 0);
        public static readonly Color Forward = Color.FromArgb(156, 196, 1); //New Green
        public static readonly Color Reverse = Color.FromArgb(225, 18, 135); //New Pink
        public static readonly Color PriorityLow = Color.FromArgb(0, 145, 234);
        public static readonly Color PriorityMedium = Color.FromArgb(249, 182, 0);
        /// <summary>
        /// PriorityHigh, ColourBad and EndPoint are the same red. PriorityMedium matches Orange.
        /// </summary>
        public static readonly Color PriorityHigh = Color.FromArgb(244, 67, 54);
        /// <summary>
        /// This matches ColourPurple.
        /// </summary>
        public static readonly Color PriorityUrgent = Color.FromArgb(128, 72, 226);

        public static readonly Color ColourNotStarted = Color.FromArgb(0, 122, 255);
        public static readonly Color ColourBad = Color.FromArgb(244, 67, 54);
        public static readonly Color ColourGood = Color.FromArgb(76, 175, 80);
        public static readonly Color ColourPurple = Color.FromArgb(128, 72, 226);

        public static readonly Color StartPoint = Color.FromArgb(0, 174, 0);
        public static readonly Color EndPoint = Color.FromArgb(244, 67, 54);

        protected Colour()
        {
        }
    }
}
