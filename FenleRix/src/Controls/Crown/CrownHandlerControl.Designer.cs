namespace FenleRix.Controls.Crown
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public partial class CrownHandlerControl
    {
        public static string GetCustomTaskList(DependencyObject obj) { return (string)obj.GetValue(CustomTaskListProperty); }
        public static void SetCustomTaskList(DependencyObject obj, string value) { obj.SetValue(CustomTaskListProperty, value); }
        public static readonly DependencyProperty CustomTaskListProperty = DependencyProperty.RegisterAttached("CustomTaskList", typeof(string), typeof(CrownHandlerControl), new PropertyMetadata(null));

        public static string GetTaskExclusionList(DependencyObject obj) { return (string)obj.GetValue(TaskExclusionListProperty); }
        public static void SetTaskExclusionList(DependencyObject obj, string value) { obj.SetValue(TaskExclusionListProperty, value); }
        public static readonly DependencyProperty TaskExclusionListProperty = DependencyProperty.RegisterAttached("TaskExclusionList", typeof(string), typeof(CrownHandlerControl), new PropertyMetadata(null));

        public static PositioningStrategy GetPositionStrategy(DependencyObject obj) { return (PositioningStrategy)obj.GetValue(PositionStrategyProperty); }
        public static void SetPositionStrategy(DependencyObject obj, PositioningStrategy value) { obj.SetValue(PositionStrategyProperty, value); }
        public static readonly DependencyProperty PositionStrategyProperty = DependencyProperty.RegisterAttached("PositionStrategy", typeof(PositioningStrategy), typeof(CrownHandlerControl), new PropertyMetadata(PositioningStrategy.RightTopInner));

        public static Thickness GetPositionDistance(DependencyObject obj) { return (Thickness)obj.GetValue(PositionDistanceProperty); }
        public static void SetPositionDistance(DependencyObject obj, Thickness value) { obj.SetValue(PositionDistanceProperty, value); }
        public static readonly DependencyProperty PositionDistanceProperty = DependencyProperty.RegisterAttached("PositionDistance", typeof(Thickness), typeof(CrownHandlerControl), new PropertyMetadata(new Thickness(20, -68, 0, 0)));

        public static Thickness GetClickPlacement(DependencyObject obj) { return (Thickness)obj.GetValue(ClickPlacementProperty); }
        public static void SetClickPlacement(DependencyObject obj, Thickness value) { obj.SetValue(ClickPlacementProperty, value); }
        public static readonly DependencyProperty ClickPlacementProperty = DependencyProperty.RegisterAttached("ClickPlacement", typeof(Thickness), typeof(CrownHandlerControl), new PropertyMetadata(new Thickness()));
    }
}
