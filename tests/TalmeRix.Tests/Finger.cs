namespace TalmeRix.Tests;

// What a finger does on the screen.
static class Finger
{
    // Taps a view through its TapGestureRecognizer.
    public static void Tap(View view)
    {
        var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
        typeof(TapGestureRecognizer).GetMethod("SendTapped", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .Invoke(tap, [view, null]);
    }

    // Taps the entry that shows item in a list.
    public static void TapItem(Syncfusion.Maui.ListView.SfListView list, object item) =>
        Tap(list.GetVisualTreeDescendants().OfType<View>().First(v => v.GestureRecognizers.Count > 0 && v.BindingContext == item));

    // Presses the button with that text inside view.
    public static void Press(View view, string text) =>
        view.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == text).SendClicked();
}
