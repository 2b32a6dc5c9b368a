// Part of the Syncfusion.Maui.Charts stand-in: hands a chart's binding context on to the axes and series it
// holds, so their {Binding} values (ItemsSource, Minimum...) resolve as in the chart's page.
using System.Collections;
using System.Collections.ObjectModel;

namespace Syncfusion.Maui.Charts;

static class Inherit
{
    public static ObservableCollection<T> Collection<T>(BindableObject owner) where T : BindableObject
    {
        var items = new ObservableCollection<T>();
        items.CollectionChanged += (s, e) => Push(owner, e.NewItems);
        return items;
    }

    public static void Push(BindableObject owner, params IEnumerable[] groups)
    {
        foreach (var group in groups)
            foreach (var item in group?.OfType<BindableObject>() ?? [])
                BindableObject.SetInheritedBindingContext(item, owner.BindingContext);
    }
}
