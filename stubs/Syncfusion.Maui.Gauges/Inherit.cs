// Part of the Syncfusion.Maui.Gauges stand-in: hands a gauge's binding context on to the axes, pointers and
// ranges it holds, so their {Binding} values resolve as in the gauge's page; changed() tells the owner of a
// change of the items or of their property named watch.
using System.Collections;
using System.Collections.ObjectModel;

namespace Syncfusion.Maui.Gauges;

static class Inherit
{
    public static ObservableCollection<T> Collection<T>(BindableObject owner, Action changed = null, string watch = null) where T : BindableObject
    {
        var items = new ObservableCollection<T>();
        items.CollectionChanged += (s, e) =>
        {
            Push(owner, e.NewItems);
            foreach (var item in e.NewItems?.OfType<BindableObject>() ?? [])
                if (watch != null) item.PropertyChanged += (o, p) => { if (p.PropertyName == watch) changed(); };
            changed?.Invoke();
        };
        return items;
    }

    public static void Push(BindableObject owner, params IEnumerable[] groups)
    {
        foreach (var group in groups)
            foreach (var item in group?.OfType<BindableObject>() ?? [])
                BindableObject.SetInheritedBindingContext(item, owner.BindingContext);
    }
}
