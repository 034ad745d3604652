// Stand-in for the phone's touch and key input event types (System.Windows.Input).
// Written from the project's callers.
namespace System.Windows.Input
{
    public enum Key { Enter = 3 }

    public class MouseButtonEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class ManipulationDelta
    {
        public Point Translation { get; internal set; }
    }

    /// <summary>
    /// Empty in this stub, unlike the phone's class, which carries the move in DeltaManipulation
    /// and CumulativeManipulation.
    /// </summary>
    public class ManipulationDeltaEventArgs : RoutedEventArgs
    {
    }

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public ManipulationDelta TotalManipulation { get; internal set; }
    }
}
