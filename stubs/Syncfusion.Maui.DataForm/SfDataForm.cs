// Stand-in for Syncfusion.Maui.DataForm.SfDataForm and its items and layout settings (Syncfusion.Maui.DataForm):
// builds an editor per declared item (groups of numeric and check box items), or per public property of
// DataObject when AutoGenerateItems is on, showing the object's values; an editor that loses focus writes its
// value back (the default commit mode), Commit writes all of them.
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;

namespace Syncfusion.Maui.DataForm;

/// <summary>
/// The editors are only a CheckBox, for bool properties and check box items, and an Entry for
/// everything else, each labelled with the bare property name. Syncfusion instead chooses editors
/// such as date pickers by property type and takes labels and validation from data annotations.
/// Here a text that fails to convert is dropped without any message, and the property keeps its old
/// value.
/// </summary>
public enum DataFormLabelPosition { Left, Top }

public class DataFormDefaultLayoutSettings : BindableObject
{
    public static readonly BindableProperty LabelPositionProperty = BindableProperty.Create(nameof(LabelPosition), typeof(DataFormLabelPosition), typeof(DataFormDefaultLayoutSettings), DataFormLabelPosition.Left);
    public static readonly BindableProperty LabelWidthProperty = BindableProperty.Create(nameof(LabelWidth), typeof(GridLength), typeof(DataFormDefaultLayoutSettings), GridLength.Star);
    public static readonly BindableProperty EditorWidthProperty = BindableProperty.Create(nameof(EditorWidth), typeof(GridLength), typeof(DataFormDefaultLayoutSettings), GridLength.Star);

    public DataFormLabelPosition LabelPosition { get => (DataFormLabelPosition)GetValue(LabelPositionProperty); set => SetValue(LabelPositionProperty, value); }
    public GridLength LabelWidth { get => (GridLength)GetValue(LabelWidthProperty); set => SetValue(LabelWidthProperty, value); }
    public GridLength EditorWidth { get => (GridLength)GetValue(EditorWidthProperty); set => SetValue(EditorWidthProperty, value); }
}

public abstract class DataFormViewItem : BindableObject
{
}

public class DataFormItem : DataFormViewItem
{
    public static readonly BindableProperty FieldNameProperty = BindableProperty.Create(nameof(FieldName), typeof(string), typeof(DataFormItem));
    public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
}

public class DataFormNumericItem : DataFormItem
{
}

public class DataFormCheckBoxItem : DataFormItem
{
}

public class DataFormGroupItem : DataFormViewItem
{
    public static readonly BindableProperty NameProperty = BindableProperty.Create(nameof(Name), typeof(string), typeof(DataFormGroupItem));
    public static readonly BindableProperty ColumnCountProperty = BindableProperty.Create(nameof(ColumnCount), typeof(int), typeof(DataFormGroupItem), 1);

    public string Name { get => (string)GetValue(NameProperty); set => SetValue(NameProperty, value); }
    public int ColumnCount { get => (int)GetValue(ColumnCountProperty); set => SetValue(ColumnCountProperty, value); }
    public ObservableCollection<DataFormItem> Items { get; } = new();
}

public class SfDataForm : ContentView
{
    static BindableProperty Make<T>(string name, T value = default) =>
        BindableProperty.Create(name, typeof(T), typeof(SfDataForm), value, propertyChanged: (b, o, n) => ((SfDataForm)b).Build());

    public static readonly BindableProperty DataObjectProperty = Make<object>(nameof(DataObject));
    public static readonly BindableProperty AutoGenerateItemsProperty = Make(nameof(AutoGenerateItems), true);
    public static readonly BindableProperty ColumnCountProperty = Make(nameof(ColumnCount), 1);
    public static readonly BindableProperty DefaultLayoutSettingsProperty = Make<DataFormDefaultLayoutSettings>(nameof(DefaultLayoutSettings));

    public object DataObject { get => GetValue(DataObjectProperty); set => SetValue(DataObjectProperty, value); }
    public bool AutoGenerateItems { get => (bool)GetValue(AutoGenerateItemsProperty); set => SetValue(AutoGenerateItemsProperty, value); }
    public int ColumnCount { get => (int)GetValue(ColumnCountProperty); set => SetValue(ColumnCountProperty, value); }
    public DataFormDefaultLayoutSettings DefaultLayoutSettings { get => (DataFormDefaultLayoutSettings)GetValue(DefaultLayoutSettingsProperty); set => SetValue(DefaultLayoutSettingsProperty, value); }
    public ObservableCollection<DataFormViewItem> Items { get; } = new();

    // The editor of each property, read back by Commit.
    readonly Dictionary<PropertyInfo, View> editors = new();

    public SfDataForm() => Items.CollectionChanged += (s, e) =>
    {
        foreach (var group in e.NewItems?.OfType<DataFormGroupItem>() ?? []) group.Items.CollectionChanged += (o, a) => Build();
        Build();
    };

    public void Commit()
    {
        foreach (var (property, editor) in editors) Commit(property, editor);
    }

    void Commit(PropertyInfo property, View editor)
    {
        if (editor is CheckBox box) { property.SetValue(DataObject, box.IsChecked); return; }
        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        var text = ((Entry)editor).Text;
        try { property.SetValue(DataObject, string.IsNullOrEmpty(text) && type != typeof(string) ? null : Convert.ChangeType(text, type, CultureInfo.InvariantCulture)); }
        catch (Exception e) when (e is FormatException or OverflowException or InvalidCastException or ArgumentException) { }
    }

    void Build()
    {
        editors.Clear();
        var stack = new VerticalStackLayout { Spacing = 8 };
        Content = new ScrollView { Content = stack };
        if (DataObject == null) return;
        var type = DataObject.GetType();
        if (AutoGenerateItems)
        {
            var all = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
            stack.Add(Fields(all.Select(p => (p, p.PropertyType == typeof(bool))), ColumnCount));
        }
        foreach (var item in AutoGenerateItems ? [] : Items)
        {
            var fields = item is DataFormGroupItem group ? group.Items : new[] { (DataFormItem)item }.AsEnumerable();
            var found = fields.Select(f => (type.GetProperty(f.FieldName ?? ""), f is DataFormCheckBoxItem)).Where(f => f.Item1 != null);
            if (item is DataFormGroupItem g) stack.Add(new Label { Text = g.Name, FontAttributes = FontAttributes.Bold });
            stack.Add(Fields(found, (item as DataFormGroupItem)?.ColumnCount ?? ColumnCount));
        }
    }

    // A grid of label + editor cells, columns cells to a row.
    Grid Fields(IEnumerable<(PropertyInfo property, bool check)> fields, int columns)
    {
        var grid = new Grid { ColumnSpacing = 8, RowSpacing = 4 };
        columns = Math.Max(1, columns);
        for (int c = 0; c < columns; c++) grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        bool top = DefaultLayoutSettings?.LabelPosition == DataFormLabelPosition.Top;
        int i = 0;
        foreach (var (property, check) in fields)
        {
            var value = property.GetValue(DataObject);
            View editor = check
                ? new CheckBox { IsChecked = value is true }
                : new Entry { Text = Convert.ToString(value, CultureInfo.InvariantCulture), Keyboard = property.PropertyType == typeof(string) ? Keyboard.Default : Keyboard.Numeric };
            editors[property] = editor;
            // The control's default commit mode (LostFocus): an edit is written back when its editor loses focus.
            editor.Unfocused += (s, e) => Commit(property, editor);
            var cell = new Grid();
            if (top) { cell.RowDefinitions.Add(new RowDefinition(GridLength.Auto)); cell.RowDefinitions.Add(new RowDefinition(GridLength.Auto)); }
            else { cell.ColumnDefinitions.Add(new ColumnDefinition(DefaultLayoutSettings?.LabelWidth ?? GridLength.Star)); cell.ColumnDefinitions.Add(new ColumnDefinition(DefaultLayoutSettings?.EditorWidth ?? GridLength.Star)); }
            cell.Add(new Label { Text = property.Name, VerticalOptions = LayoutOptions.Center }, 0, 0);
            cell.Add(editor, top ? 0 : 1, top ? 1 : 0);
            grid.Add(cell, i % columns, i / columns);
            i++;
        }
        return grid;
    }
}
