/*
 * Defines named integer constants for item, tab strip, slide and transition settings; each enum
 * numbers its members from zero without gaps, so the zero member is what an unassigned field of
 * that type holds.
 */
namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
    public enum InheritBool
    {
        /// <summary>
        /// Because Inherit is 0, a default-initialized InheritBool is Inherit rather than False.
        /// </summary>
        Inherit = 0,
        False = 1,
        True = 2
    }

    public enum ItemIconVisibility
    {
        Always = 0,
        WhenChecked = 1,
        WhenExpandable = 2
    }

    /// <summary>
    /// Internal, so it is usable only inside this assembly and cannot appear in a public member's
    /// signature.
    /// </summary>
    internal enum ItemLookType
    {
        Normal = 0,
        Selected = 1,
        ChildSelected = 2,
        Disabled = 3
    }

    public enum ItemToggleType
    {
        None = 0,
        CheckBox = 1,
        RadioButton = 2,
        RadioCheckBox = 3
    }

    /// <summary>
    /// Also internal; Dense is the zero default.
    /// </summary>
    internal enum JavaScriptArrayType
    {
        Dense = 0,
        Sparse = 1
    }

    public enum SlideType
    {
        None = 0,
        ExponentialAccelerate = 1,
        ExponentialDecelerate = 2,
        Linear = 3,
        QuadraticAccelerate = 4,
        QuadraticDecelerate = 5
    }

    public enum TabOrientation
    {
        Horizontal = 0,
        VerticalColumn = 1,
        VerticalTopToBottom = 2,
        VerticalBottomToTop = 3
    }

    public enum TabStripAlign
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Justify = 3
    }

    public enum TabStripOrientation
    {
        HorizontalTopToBottom = 0,
        HorizontalBottomToTop = 1,
        VerticalLeftToRight = 2,
        VerticalRightToLeft = 3
    }

    public enum TextAlign
    {
        Left = 0,
        Right = 1,
        /// <summary>
        /// Center is 2 here but 1 in TabStripAlign, so a numeric cast between them mismatches:
        /// TabStripAlign.Center (1) becomes TextAlign.Right.
        /// </summary>
        Center = 2
    }

    public enum TransitionType
    {
        /// <summary>
        /// Members run 0 through 22; None is the zero default.
        /// </summary>
        None = 0,
        Custom = 1,
        Dissolve = 2,
        Fade = 3,
        IrisCircle = 4,
        IrisCircleIn = 5,
        IrisCross = 6,
        IrisCrossIn = 7,
        IrisDiamond = 8,
        IrisDiamondIn = 9,
        IrisPlus = 10,
        IrisPlusIn = 11,
        IrisSquare = 12,
        IrisSquareIn = 13,
        IrisStar = 14,
        IrisStarIn = 15,
        Pixelate = 16,
        Wheel2 = 17,
        Wheel8 = 18,
        WipeDown = 19,
        WipeLeft = 20,
        WipeRight = 21,
        WipeUp = 22
    }
}
