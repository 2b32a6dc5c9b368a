namespace DravaRen.Helpers
{
    /// <summary>
    /// The property-change base that the kiosk view models take from DravaRen.Helpers; the MVVM
    /// toolkit's ObservableObject does the work.
    /// </summary>
    public abstract class ObservableObject : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
    }
}
