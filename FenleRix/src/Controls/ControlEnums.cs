/*
 * Declares the value sets for the controls layer: border fade direction, slider data source,
 * pointer and task-selection kinds, placement strategies, slide directions and a three-state
 * visual. Every member has an explicit number, so its value stays the same when members are
 * reordered.
 */
namespace FenleRix.Controls
{
    public enum FadingBorderAnimationTypes
    {
        None = 0,
        Out = 1,
        In = 2,
    }

    public enum GestureSliderDataSource
    {
        Task = 0,
        Gesture = 1,
    }

    /// <summary>
    /// Unknown is 0, so an unset PointerType field reads as Unknown.
    /// </summary>
    public enum PointerType
    {
        Unknown = 0,
        Control = 1,
        Gesture = 2,
        ActionGroup = 3,
    }

    /// <summary>
    /// After Unknown (0), the placements are grouped as follows. Four absolute corners take 1 to 4.
    /// Eight groups of four take 5 to 36 and run clockwise from TopLeft to LeftTop, each with
    /// Outer, Inner and their Flip forms. Nine parent anchors take 37 to 45, clockwise from
    /// top-left and ending at center. Two self-relative placements take 46 and 47.
    /// </summary>
    public enum PositioningStrategy
    {
        Unknown = 0,
        AbsoluteTopLeft = 1,
        AbsoluteTopRight = 2,
        AbsoluteBotLeft = 3,
        AbsoluteBotRight = 4,
        /// <summary>
        /// The Inner/Outer order alternates between groups: TopLeft lists Outer first and TopRight
        /// lists Inner first. So a member can't be found by adding a fixed offset to its group's
        /// start.
        /// </summary>
        TopLeftOuter = 5,
        TopLeftInner = 6,
        TopleftOuterFlip = 7,
        TopLeftInnerFlip = 8,
        TopRightInner = 9,
        TopRightOuter = 10,
        TopRightInnerFlip = 11,
        TopRightOuterFlip = 12,
        RightTopOuter = 13,
        RightTopInner = 14,
        RightTopOuterFlip = 15,
        RightTopInnerFlip = 16,
        RightBotInner = 17,
        RightBotOuter = 18,
        RightBotInnerFlip = 19,
        RightBotOuterFlip = 20,
        BotRightOuter = 21,
        BotRightInner = 22,
        BotRightOuterFlip = 23,
        BotRightInnerFlip = 24,
        BotLeftInner = 25,
        BotLeftOuter = 26,
        BotLeftInnerFlip = 27,
        BotLeftOuterFlip = 28,
        LeftBotOuter = 29,
        LeftBotInner = 30,
        LeftBotOuterFlip = 31,
        LeftBotInnerFlip = 32,
        LeftTopInner = 33,
        LeftTopOuter = 34,
        LeftTopInnerFlip = 35,
        LeftTopOuterFlip = 36,
        ParentTopLeft = 37,
        ParentTopCenter = 38,
        ParentTopRight = 39,
        ParentRightCenter = 40,
        ParentBottomRight = 41,
        ParentBottomCenter = 42,
        ParentBottomLeft = 43,
        ParentLeftCenter = 44,
        ParentCenter = 45,
        RelativeSelfTopCenter = 46,
        RelativeSelfRight = 47,
    }

    public enum SlideDirections
    {
        Left = 0,
        Right = 1,
        Up = 2,
        Down = 3,
        Random = 4,
    }

    public enum TaskSelectType
    {
        Unknown = 0,
        Control = 1,
        GestureAction = 2,
        ControlAction = 3,
        Gesture = 4,
        DirectedGesture = 5,
    }

    /// <summary>
    /// Each value is one less than its name: One is 0 and Three is 2.
    /// </summary>
    public enum ThreeStateVisualStates
    {
        One = 0,
        Two = 1,
        Three = 2,
    }
}
