/*
 * Builds the visual tree for one CPR-run chat entry and binds each part to a ChatPELTAVIAViewItem.
 * LoadDataTemplate creates every element, sets fixed styling, attaches typed bindings and nests
 * the pieces into a root Grid of three columns: left side panel, message body, right side panel.
 * The message body shows a sender name, a rounded bubble holding a run count and a point total,
 * and a touch behavior that routes taps and long presses to one command with different parameters.
 * The side panels hold an avatar, a share button and a timestamp, each shown or hidden from flags
 * on the item. Only one resource is looked up at run time, the InvertedBoolConverter, which is
 * resolved through the parents passed to the constructor.
 */
using System;
using System.Reflection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Microsoft.Maui.Graphics;
using ButtonBase = Syncfusion.Maui.Core.ButtonBase;

namespace TalmeRix.Views;

public partial class ChatPELTAVIAViewDictionary : ResourceDictionary {
    private sealed partial class bqz {
        // The XAML parents (this dictionary) and name scopes the template resolves its resources in.
        readonly object[] parentValues;
        /// <summary>
        /// Name scopes shared by every tree this instance builds. They are handed, through the
        /// locals b and cm, to the static resource lookup as the outer scopes after the root's own
        /// per-call scope.
        /// </summary>
        readonly NameScope _scope0 = new NameScope(), _scope16 = new NameScope();
        /// <summary>
        /// The parents are kept in the order given and later copied behind the template's own
        /// elements, so they are searched after them when a resource key is resolved.
        /// </summary>
        internal bqz(params object[] parents) => parentValues = parents;

        /// <summary>
        /// Builds one chat entry for a ChatPELTAVIAViewItem. The root grid has three columns: Auto
        /// for the left side panel, Star for the message body and Auto for the right side panel.
        /// Since only the middle column stretches, a hidden side panel collapses to zero width and
        /// the body takes its room.
        /// </summary>
        internal object LoadDataTemplate() {
            // Local aliases for the shared scopes. They are used only when building the scope list
            // for the converter lookup further down.
            NameScope b = _scope0;
            NameScope cm = _scope16;
            // Every element, binding extension, row definition and span is created up front and
            // wired together in the steps below. Each call therefore returns a new, separate tree,
            // so list entries built from this template never share views or bindings.
            BindingExtension mm = new BindingExtension();
            BindingExtension ms = new BindingExtension();
            BindingExtension on = new BindingExtension();
            RowDefinition @or = new RowDefinition();
            RowDefinition pw = new RowDefinition();
            RowDefinition rt = new RowDefinition();
            RowDefinition st = new RowDefinition();
            BindingExtension @add = new BindingExtension();
            RoundRectangle @and = new RoundRectangle();
            BindingExtension aps = new BindingExtension();
            Image arg = new Image();
            Border cpp = new Border();
            BindingExtension del = new BindingExtension();
            BindingExtension end = new BindingExtension();
            BindingExtension @for = new BindingExtension();
            Syncfusion.Maui.Buttons.SfButton @get = new Syncfusion.Maui.Buttons.SfButton();
            StaticResourceExtension hot = new StaticResourceExtension();
            BindingExtension @int = new BindingExtension();
            BindingExtension key = new BindingExtension();
            Label lat = new Label();
            Grid len = new Grid();
            BindingExtension let = new BindingExtension();
            RowDefinition lng = new RowDefinition();
            RowDefinition msg = new RowDefinition();
            RowDefinition @new = new RowDefinition();
            BindingExtension @not = new BindingExtension();
            BindingExtension obj = new BindingExtension();
            Label ooa = new Label();
            BindingExtension oob = new BindingExtension();
            BindingExtension ooc = new BindingExtension();
            BindingExtension ood = new BindingExtension();
            BindingExtension ooe = new BindingExtension();
            CommunityToolkit.Maui.Behaviors.TouchBehavior oof = new CommunityToolkit.Maui.Behaviors.TouchBehavior();
            BindingExtension oog = new BindingExtension();
            BindingExtension ooh = new BindingExtension();
            BindingExtension ooi = new BindingExtension();
            RoundRectangle ooj = new RoundRectangle();
            Border ook = new Border();
            Span ool = new Span();
            BindingExtension oom = new BindingExtension();
            Span oon = new Span();
            Span ooo = new Span();
            FormattedString oop = new FormattedString();
            Label ooq = new Label();
            BindingExtension oor = new BindingExtension();
            Span oos = new Span();
            Span oot = new Span();
            FormattedString oou = new FormattedString();
            Label oov = new Label();
            Grid oow = new Grid();
            Grid oox = new Grid();
            Grid ooy = new Grid();
            Grid ooz = new Grid();
            BindingExtension opa = new BindingExtension();
            RowDefinition opb = new RowDefinition();
            RowDefinition opc = new RowDefinition();
            RowDefinition opd = new RowDefinition();
            BindingExtension ope = new BindingExtension();
            BindingExtension opf = new BindingExtension();
            BindingExtension opg = new BindingExtension();
            Syncfusion.Maui.Buttons.SfButton oph = new Syncfusion.Maui.Buttons.SfButton();
            BindingExtension opi = new BindingExtension();
            BindingExtension opj = new BindingExtension();
            Label opk = new Label();
            Grid opl = new Grid();
            Grid opm = new Grid();
            // The root gets a fresh name scope on each call, so names registered inside one entry
            // cannot collide with those in another entry built from the same template.
            NameScope opn = new NameScope();
            NameScope.SetNameScope(opm, opn);
            // OneTime bindings read their value once, when the binding context is applied, and
            // then ignore later property changes. Margin, alignment, visibility flags, colors and
            // commands set this way stay fixed for the life of the entry.
            mm.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            mm.Path = "CurrentMargin";
            mm.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, Microsoft.Maui.Thickness>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.CurrentMargin, true),
            null
            ,null
            );
            // ProvideValue turns the extension into a binding from the Mode, Path and TypedBinding
            // set so far. Each extension is therefore fully configured before this call, and
            // properties set on it afterwards would not reach the binding.
            object opo = ((IMarkupExtension<BindingBase>)mm).ProvideValue(null);
            opm.SetBinding(View.MarginProperty, (BindingBase)opo);
            // A uniform 4 unit padding on the root adds to the bound CurrentMargin, so the content
            // sits 4 units inside whatever margin the item supplies.
            opm.SetValue(Layout.PaddingProperty, new Thickness(4d));
            ms.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            ms.Path = "HorMode";
            ms.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, Microsoft.Maui.Controls.LayoutOptions>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.HorMode, true),
            null
            ,null
            );
            object opp = ((IMarkupExtension<BindingBase>)ms).ProvideValue(null);
            opm.SetBinding(View.HorizontalOptionsProperty, (BindingBase)opp);
            opm.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            opm.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollection(new ColumnDefinition[] {new ColumnDefinition() { Width = GridLength.Auto}, new ColumnDefinition() { Width = GridLength.Star}, new ColumnDefinition() { Width = GridLength.Auto}}));
            // The whole left side panel is shown only when LeftSideViewEnable is true. When
            // hidden, its Auto column measures zero.
            on.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            on.Path = "LeftSideViewEnable";
            on.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, bool>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.LeftSideViewEnable, true),
            null
            ,null
            );
            object opq = ((IMarkupExtension<BindingBase>)on).ProvideValue(null);
            len.SetBinding(VisualElement.IsVisibleProperty, (BindingBase)opq);
            // EndAndExpand pushes the left panel toward the body column, keeping the avatar and
            // button next to the bubble rather than at the far edge.
            len.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
            len.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            // The four rows are Auto, default (Star), Auto, Auto. The avatar takes row 0 by
            // default, the share button row 1 and the timestamp row 3, while row 2 holds nothing.
            // Because rt has no child, it contributes no height.
            @or.SetValue(RowDefinition.HeightProperty, GridLength.Auto);
            ((DefinitionCollection<RowDefinition>)len.GetValue(Grid.RowDefinitionsProperty)).Add(@or);
            ((DefinitionCollection<RowDefinition>)len.GetValue(Grid.RowDefinitionsProperty)).Add(pw);
            rt.SetValue(RowDefinition.HeightProperty, GridLength.Auto);
            ((DefinitionCollection<RowDefinition>)len.GetValue(Grid.RowDefinitionsProperty)).Add(rt);
            st.SetValue(RowDefinition.HeightProperty, GridLength.Auto);
            ((DefinitionCollection<RowDefinition>)len.GetValue(Grid.RowDefinitionsProperty)).Add(st);
            // The avatar frame is visible only for peer messages, bound once to IsPeer.
            @add.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            @add.Path = "IsPeer";
            @add.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, bool>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.IsPeer, true),
            null
            ,null
            );
            object opr = ((IMarkupExtension<BindingBase>)@add).ProvideValue(null);
            cpp.SetBinding(VisualElement.IsVisibleProperty, (BindingBase)opr);
            cpp.SetValue(VisualElement.BackgroundColorProperty, Colors.WhiteSmoke);
            cpp.SetValue(Border.PaddingProperty, new Thickness(0d));
            cpp.SetValue(Border.StrokeThicknessProperty, 1d);
            cpp.SetValue(Border.StrokeProperty, Brush.LightGray);
            cpp.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            cpp.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
            // A 12 unit corner radius on a frame around a 32 by 32 image, with zero padding and a
            // 1 unit light gray stroke, clips the picture to a rounded square rather than a full
            // circle, which would need 16.
            @and.SetValue(RoundRectangle.CornerRadiusProperty, new CornerRadius(12d));
            cpp.SetValue(Border.StrokeShapeProperty, @and);
            arg.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            arg.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
            arg.SetValue(Image.AspectProperty, Aspect.AspectFill);
            // No Mode is set here, so the binding uses the default mode of Image.Source. The
            // handler entry tells the binding to listen for change notifications named UserTImage
            // on the item, so a new picture can appear without rebuilding the entry.
            aps.Path = "UserTImage";
            aps.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, global::Microsoft.Maui.Controls.ImageSource>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.UserTImage, true),            (tsource,tvalue) => tsource.UserTImage = tvalue
            
            ,new Tuple<Func<ChatPELTAVIAViewItem, object>, string>[] {
                new (static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => tsource, "UserTImage"),
            }
            );
            object ops = ((IMarkupExtension<BindingBase>)aps).ProvideValue(null);
            arg.SetBinding(Image.SourceProperty, (BindingBase)ops);
            // The image is fixed at 32 by 32 and fills that box with AspectFill, cropping any
            // picture whose aspect ratio differs.
            arg.SetValue(VisualElement.WidthRequestProperty, 32d);
            arg.SetValue(VisualElement.HeightRequestProperty, 32d);
            cpp.SetValue(Border.ContentProperty, arg);
            len.Children.Add(cpp);
            // The left share button sits in row 1, under the avatar, and is shown only when
            // HasLeftShareButton is true.
            @get.SetValue(Grid.RowProperty, 1);
            del.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            del.Path = "HasLeftShareButton";
            del.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, bool>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.HasLeftShareButton, true),
            null
            ,null
            );
            object opt = ((IMarkupExtension<BindingBase>)del).ProvideValue(null);
            @get.SetBinding(VisualElement.IsVisibleProperty, (BindingBase)opt);
            @get.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            @get.SetValue(ButtonBase.ImageAlignmentProperty, Syncfusion.Maui.Core.Alignment.Top);
            @get.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            @get.SetValue(ButtonBase.ShowIconProperty, true);
            @get.SetValue(View.MarginProperty, new Thickness(0d));
            @get.SetValue(Syncfusion.Maui.Buttons.SfButton.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black);
            @get.SetValue(ButtonBase.ImageSourceProperty, Microsoft.Maui.Controls.ImageSource.FromFile("talk_w_24.png"));
            // A corner radius of 16 on a 32 by 32 button is half its width, so the button is drawn
            // as a circle.
            @get.SetValue(Syncfusion.Maui.Buttons.SfButton.CornerRadiusProperty, new Microsoft.Maui.CornerRadius(16d));
            @get.SetValue(VisualElement.WidthRequestProperty, 32d);
            @get.SetValue(VisualElement.HeightRequestProperty, 32d);
            // The same RGBA color is set both as BackgroundColor and as a solid Background brush,
            // so both properties agree on the fill.
            @get.SetValue(VisualElement.BackgroundColorProperty, new Microsoft.Maui.Graphics.Color(0.43529412f, 0.654902f, 0.7176471f, 1f));
            @get.SetValue(Syncfusion.Maui.Buttons.SfButton.BackgroundProperty, new Microsoft.Maui.Controls.SolidColorBrush(new Microsoft.Maui.Graphics.Color(0.43529412f, 0.654902f, 0.7176471f, 1f)));
            @get.SetValue(ButtonBase.EnableRippleEffectProperty, true);
            // Pressing the share button runs MDXItemCommand with ShareCommandParamData as its
            // parameter. The tap and long press on the bubble call the same command with other
            // parameter objects, so the handler tells actions apart by the parameter it receives.
            end.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            end.Path = "MDXItemCommand";
            end.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, System.Windows.Input.ICommand>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.MDXItemCommand, true),
            null
            ,null
            );
            object opu = ((IMarkupExtension<BindingBase>)end).ProvideValue(null);
            @get.SetBinding(ButtonBase.CommandProperty, (BindingBase)opu);
            @for.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            @for.Path = "ShareCommandParamData";
            @for.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, TalmeRix.CommandParamData>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.ShareCommandParamData, true),
            null
            ,null
            );
            object opv = ((IMarkupExtension<BindingBase>)@for).ProvideValue(null);
            @get.SetBinding(ButtonBase.CommandParameterProperty, (BindingBase)opv);
            // A 24 unit icon inside the 32 unit button leaves 4 units of background on each side.
            @get.SetValue(ButtonBase.ImageSizeProperty, 24d);
            len.Children.Add(@get);
            // The left timestamp goes in row 3 and, through the converter resolved below, is
            // visible only when IsPeer is false, the opposite of the avatar above it.
            lat.SetValue(Grid.RowProperty, 3);
            // The converter is fetched as a static resource by key. A service provider is built
            // that gives the lookup the chain of parent objects, a type resolver and a source
            // position, and the extension walks that chain looking for the key in resources.
            hot.Key = "InvertedBoolConverter";
            StaticResourceExtension oqu = hot;
            XamlServiceProvider oqv = new XamlServiceProvider();
            XamlServiceProvider oqw = oqv;
            System.Type oqx = typeof(IProvideValueTarget);
            // The parent chain runs from innermost to outermost: the binding extension, the
            // timestamp label, the left panel grid, the root grid, then the stored parents
            // starting at index 4. With one stored parent the array has 5 entries. The key must be
            // reachable somewhere along this chain.
            object[] opx = new object[parentValues.Length + 4];
            System.Array.Copy(parentValues, 0, opx, 4, parentValues.Length);
            opx[0] = @int;
            opx[1] = lat;
            opx[2] = len;
            opx[3] = opm;
            // The target property named here is BindingExtension.Converter, the property that
            // receives the looked-up value. The scope list starts with the root's own scope for
            // the template's elements and ends with the two shared scopes.
            Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider oqz = new Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider
                     (opx, typeof(BindingExtension).GetRuntimeProperty("Converter"), new INameScope[] {opn, opn, opn, opn, opn, cm, b}, false);
            object opy = oqz;
            // The same provider object is registered for both IProvideValueTarget and
            // IReferenceProvider, so the parent chain and name lookups come from one source.
            oqw.Add(oqx, oqz);
            oqv.Add(typeof(IReferenceProvider), opy);
            XamlServiceProvider ora = oqv;
            System.Type orb = typeof(IXamlTypeResolver);
            // Maps the XML prefixes to namespaces and assemblies so that any type name met during
            // the lookup can be resolved. The default prefix and x map to the standard MAUI and
            // XAML namespaces.
            XmlNamespaceResolver orc = new XmlNamespaceResolver();
            orc.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
            orc.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
            orc.Add("local", "clr-namespace:TalmeRix.Views");
            orc.Add("helpers", "clr-namespace:DravaRen.Helpers");
            orc.Add("buttons", "clr-namespace:Syncfusion.Maui.Buttons;assembly=Syncfusion.Maui.Buttons");
            orc.Add("syncfusion", "clr-namespace:Syncfusion.Maui.Buttons;assembly=Syncfusion.Maui.Buttons");
            orc.Add("xct", "http://schemas.microsoft.com/dotnet/2022/maui/toolkit");
            orc.Add("system", "clr-namespace:System;assembly=netstandard");
            orc.Add("inputLayout", "clr-namespace:Syncfusion.Maui.Core;assembly=Syncfusion.Maui.Core");
            orc.Add("navigationdrawer", "clr-namespace:Syncfusion.Maui.NavigationDrawer;assembly=Syncfusion.Maui.NavigationDrawer");
            orc.Add("syncfusionlist", "clr-namespace:Syncfusion.Maui.ListView;assembly=Syncfusion.Maui.ListView");
            orc.Add("progressBar", "clr-namespace:Syncfusion.Maui.ProgressBar;assembly=Syncfusion.Maui.ProgressBar");
            orc.Add("badge", "clr-namespace:Syncfusion.Maui.Core;assembly=Syncfusion.Maui.Core");
            orc.Add("core", "clr-namespace:Syncfusion.Maui.Core;assembly=Syncfusion.Maui.Core");
            orc.Add("tabView", "clr-namespace:Syncfusion.Maui.TabView;assembly=Syncfusion.Maui.TabView");
            orc.Add("dataSource", "clr-namespace:Syncfusion.Maui.DataSource;assembly=Syncfusion.Maui.DataSource");
            orc.Add("editors", "clr-namespace:Syncfusion.Maui.Inputs;assembly=Syncfusion.Maui.Inputs");
            orc.Add("shimmer", "clr-namespace:Syncfusion.Maui.Shimmer;assembly=Syncfusion.Maui.Core");
            orc.Add("chip", "clr-namespace:Syncfusion.Maui.Core;assembly=Syncfusion.Maui.Core");
            orc.Add("rating", "clr-namespace:Syncfusion.Maui.Inputs;assembly=Syncfusion.Maui.Inputs");
            // Type names are resolved against the prefix map above and, for clr-namespace entries
            // without an assembly, against the assembly that contains bqz.
            ora.Add(orb, new XamlTypeResolver(orc, typeof(bqz).Assembly));
            // Supplies a source position so any error raised by the lookup can point at where the
            // resource was referenced.
            oqv.Add(typeof(IXmlLineInfoProvider), (new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(574, 7))));
            // The converter is placed on @int before its ProvideValue runs further down. Set after
            // that call, it would be missing from the resulting binding and the label would show
            // for peers instead.
            object opz = ((IMarkupExtension)oqu).ProvideValue(oqv);
            @int.Converter = (Microsoft.Maui.Controls.IValueConverter)opz;
            @int.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            @int.Path = "IsPeer";
            @int.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, bool>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.IsPeer, true),
            null
            ,null
            );
            object oqa = ((IMarkupExtension<BindingBase>)@int).ProvideValue(null);
            lat.SetBinding(VisualElement.IsVisibleProperty, (BindingBase)oqa);
            // TimeStamp is bound OneWay with a handler for its own name, so the timestamp text
            // updates whenever the item raises a change for TimeStamp.
            key.Mode = Microsoft.Maui.Controls.BindingMode.OneWay;
            key.Path = "TimeStamp";
            key.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, string>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.TimeStamp, true),
            null
            
            ,new Tuple<Func<ChatPELTAVIAViewItem, object>, string>[] {
                new (static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => tsource, "TimeStamp"),
            }
            );
            object oqb = ((IMarkupExtension<BindingBase>)key).ProvideValue(null);
            lat.SetBinding(Label.TextProperty, (BindingBase)oqb);
            lat.SetValue(Label.FontSizeProperty, 11d);
            lat.SetValue(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black);
            len.Children.Add(lat);
            opm.Children.Add(len);
            // The message body fills the Star column. Its horizontal side margins of 4 keep it
            // apart from the side panels.
            ooz.SetValue(Grid.ColumnProperty, 1);
            ooz.SetValue(View.MarginProperty, new Thickness(4d, 0d, 4d, 0d));
            let.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            let.Path = "HorMode";
            let.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, Microsoft.Maui.Controls.LayoutOptions>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.HorMode, true),
            null
            ,null
            );
            object oqc = ((IMarkupExtension<BindingBase>)let).ProvideValue(null);
            // HorMode is bound on both the root and the body grid, so the same alignment choice
            // places the whole entry and the body within it.
            ooz.SetBinding(View.HorizontalOptionsProperty, (BindingBase)oqc);
            ooz.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            // Three Auto rows hold the sender name in row 0, the bubble in row 1 and nothing in
            // row 2. Each row is sized to its content, so a hidden name leaves no gap above the
            // bubble.
            lng.SetValue(RowDefinition.HeightProperty, GridLength.Auto);
            ((DefinitionCollection<RowDefinition>)ooz.GetValue(Grid.RowDefinitionsProperty)).Add(lng);
            msg.SetValue(RowDefinition.HeightProperty, GridLength.Auto);
            ((DefinitionCollection<RowDefinition>)ooz.GetValue(Grid.RowDefinitionsProperty)).Add(msg);
            @new.SetValue(RowDefinition.HeightProperty, GridLength.Auto);
            ((DefinitionCollection<RowDefinition>)ooz.GetValue(Grid.RowDefinitionsProperty)).Add(@new);
            // The sender name label is shown only for peer messages.
            @not.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            @not.Path = "IsPeer";
            @not.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, bool>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.IsPeer, true),
            null
            ,null
            );
            object oqd = ((IMarkupExtension<BindingBase>)@not).ProvideValue(null);
            ooa.SetBinding(VisualElement.IsVisibleProperty, (BindingBase)oqd);
            // With no Mode set, the name label uses Label.Text's default mode, and the handler
            // listens for UserName changes on the item.
            obj.Path = "UserName";
            obj.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, string>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.UserName, true),            (tsource,tvalue) => tsource.UserName = tvalue
            
            ,new Tuple<Func<ChatPELTAVIAViewItem, object>, string>[] {
                new (static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => tsource, "UserName"),
            }
            );
            object oqe = ((IMarkupExtension<BindingBase>)obj).ProvideValue(null);
            ooa.SetBinding(Label.TextProperty, (BindingBase)oqe);
            ooa.SetValue(Label.FontSizeProperty, 14d);
            ooa.SetValue(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black);
            ooz.Children.Add(ooa);
            // ooy holds the bubble in row 1 and carries the touch behavior, so touches anywhere
            // over the bubble area are caught.
            ooy.SetValue(Grid.RowProperty, 1);
            oob.Path = "MDXItemCommand";
            oob.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, System.Windows.Input.ICommand>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.MDXItemCommand, true),            (tsource,tvalue) => tsource.MDXItemCommand = tvalue
            
            ,new Tuple<Func<ChatPELTAVIAViewItem, object>, string>[] {
                new (static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => tsource, "MDXItemCommand"),
            }
            );
            object oqf = ((IMarkupExtension<BindingBase>)oob).ProvideValue(null);
            // A long press runs MDXItemCommand with LongPressMenuCommandParamData as its
            // parameter.
            oof.SetBinding(CommunityToolkit.Maui.Behaviors.TouchBehavior.LongPressCommandProperty, (BindingBase)oqf);
            ooc.Path = "LongPressMenuCommandParamData";
            ooc.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, TalmeRix.CommandParamData>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.LongPressMenuCommandParamData, true),            (tsource,tvalue) => tsource.LongPressMenuCommandParamData = tvalue
            
            ,new Tuple<Func<ChatPELTAVIAViewItem, object>, string>[] {
                new (static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => tsource, "LongPressMenuCommandParamData"),
            }
            );
            object oqg = ((IMarkupExtension<BindingBase>)ooc).ProvideValue(null);
            oof.SetBinding(CommunityToolkit.Maui.Behaviors.TouchBehavior.LongPressCommandParameterProperty, (BindingBase)oqg);
            ood.Path = "MDXItemCommand";
            ood.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, System.Windows.Input.ICommand>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.MDXItemCommand, true),            (tsource,tvalue) => tsource.MDXItemCommand = tvalue
            
            ,new Tuple<Func<ChatPELTAVIAViewItem, object>, string>[] {
                new (static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => tsource, "MDXItemCommand"),
            }
            );
            object oqh = ((IMarkupExtension<BindingBase>)ood).ProvideValue(null);
            // A normal tap runs the same MDXItemCommand, this time with MenuCommandParamData. Only
            // the parameter object differs between the two gestures.
            oof.SetBinding(CommunityToolkit.Maui.Behaviors.TouchBehavior.CommandProperty, (BindingBase)oqh);
            ooe.Path = "MenuCommandParamData";
            ooe.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, TalmeRix.CommandParamData>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.MenuCommandParamData, true),            (tsource,tvalue) => tsource.MenuCommandParamData = tvalue
            
            ,new Tuple<Func<ChatPELTAVIAViewItem, object>, string>[] {
                new (static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => tsource, "MenuCommandParamData"),
            }
            );
            object oqi = ((IMarkupExtension<BindingBase>)ooe).ProvideValue(null);
            oof.SetBinding(CommunityToolkit.Maui.Behaviors.TouchBehavior.CommandParameterProperty, (BindingBase)oqi);
            // The press must be held 1000 milliseconds, one second, before it counts as a long
            // press rather than a tap.
            oof.SetValue(CommunityToolkit.Maui.Behaviors.TouchBehavior.LongPressDurationProperty, 1000);
            ((System.Collections.Generic.ICollection<Behavior>)ooy.GetValue(VisualElement.BehaviorsProperty)).Add(oof);
            oog.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            oog.Path = "PeerMode";
            oog.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, Microsoft.Maui.Controls.LayoutOptions>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.PeerMode, true),
            null
            ,null
            );
            object oqj = ((IMarkupExtension<BindingBase>)oog).ProvideValue(null);
            // PeerMode sets the bubble's horizontal alignment inside the body, separately from the
            // HorMode alignment applied to the body itself.
            oox.SetBinding(View.HorizontalOptionsProperty, (BindingBase)oqj);
            oox.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            ooh.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            ooh.Path = "TalkBackgroundColor";
            ooh.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, Microsoft.Maui.Graphics.Color>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.TalkBackgroundColor, true),
            null
            ,null
            );
            object oqk = ((IMarkupExtension<BindingBase>)ooh).ProvideValue(null);
            // ook is a background-only Border with no content. It shares a grid cell with the
            // label grid and is added first, so it is drawn behind the labels and stretches to
            // fill their size, which gives the bubble its color and shape.
            ook.SetBinding(VisualElement.BackgroundColorProperty, (BindingBase)oqk);
            ook.SetValue(Border.StrokeThicknessProperty, 0d);
            ook.SetValue(Border.StrokeProperty, Brush.Transparent);
            ook.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            ook.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            ooi.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            ooi.Path = "CurrentCornerRadius";
            ooi.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, Microsoft.Maui.CornerRadius>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.CurrentCornerRadius, true),
            null
            ,null
            );
            object oql = ((IMarkupExtension<BindingBase>)ooi).ProvideValue(null);
            // The bubble's rounding comes from CurrentCornerRadius, bound once. Each corner can
            // differ, since a CornerRadius carries four values.
            ooj.SetBinding(RoundRectangle.CornerRadiusProperty, (BindingBase)oql);
            ook.SetValue(Border.StrokeShapeProperty, ooj);
            oox.Children.Add(ook);
            // Two Auto columns put the count label and the point label side by side, each only as
            // wide as its text.
            oow.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollection(new ColumnDefinition[] {new ColumnDefinition() { Width = GridLength.Auto}, new ColumnDefinition() { Width = GridLength.Auto}}));
            ooq.SetValue(View.MarginProperty, new Thickness(8d));
            ooq.SetValue(Label.LineBreakModeProperty, LineBreakMode.CharacterWrap);
            ooq.SetValue(Label.HorizontalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Start);
            ooq.SetValue(Label.VerticalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Start);
            // The count label is built from three spans: the fixed prefix "CPR ", the bound count
            // and a fixed suffix. All three are laid out as one run of text with CharacterWrap.
            ool.SetValue(Span.TextProperty, "CPR ");
            ool.SetValue(Span.FontSizeProperty, 12d);
            ool.SetValue(Span.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black);
            ool.SetValue(Span.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.None);
            oop.Spans.Add(ool);
            // The run count is bound OneWay with a change handler, so the large number refreshes
            // in place as the item raises changes for CPRRunCountText.
            oom.Mode = Microsoft.Maui.Controls.BindingMode.OneWay;
            oom.Path = "CPRRunCountText";
            oom.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, string>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.CPRRunCountText, true),
            null
            
            ,new Tuple<Func<ChatPELTAVIAViewItem, object>, string>[] {
                new (static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => tsource, "CPRRunCountText"),
            }
            );
            object oqm = ((IMarkupExtension<BindingBase>)oom).ProvideValue(null);
            oon.SetBinding(Span.TextProperty, (BindingBase)oqm);
            oon.SetValue(Span.FontSizeProperty, 38d);
            oon.SetValue(Span.TextColorProperty, Microsoft.Maui.Graphics.Colors.Red);
            oon.SetValue(Span.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.Bold);
            // The count is drawn red, bold, 38 units and in the digital7 font family. If no font
            // is registered under that name, the platform falls back to its default font.
            oon.SetValue(Span.FontFamilyProperty, "digital7");
            oop.Spans.Add(oon);
            ooo.SetValue(Span.TextProperty, "  회");
            ooo.SetValue(Span.FontSizeProperty, 12d);
            ooo.SetValue(Span.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black);
            ooo.SetValue(Span.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.None);
            oop.Spans.Add(ooo);
            ooq.SetValue(Label.FormattedTextProperty, oop);
            oow.Children.Add(ooq);
            oov.SetValue(View.MarginProperty, new Thickness(8d));
            oov.SetValue(Grid.ColumnProperty, 1);
            oov.SetValue(Label.LineBreakModeProperty, LineBreakMode.CharacterWrap);
            oov.SetValue(Label.HorizontalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Start);
            // The point label aligns its text to the bottom, so its 18 unit figures line up with
            // the bottom of the taller 38 unit count beside it.
            oov.SetValue(Label.VerticalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.End);
            oor.Mode = Microsoft.Maui.Controls.BindingMode.OneWay;
            // The point total follows the same OneWay pattern as the count, shown blue, bold and
            // 18 units, followed by a fixed 12 unit suffix span.
            oor.Path = "CPRRunPointText";
            oor.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, string>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.CPRRunPointText, true),
            null
            
            ,new Tuple<Func<ChatPELTAVIAViewItem, object>, string>[] {
                new (static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => tsource, "CPRRunPointText"),
            }
            );
            object oqn = ((IMarkupExtension<BindingBase>)oor).ProvideValue(null);
            oos.SetBinding(Span.TextProperty, (BindingBase)oqn);
            oos.SetValue(Span.FontSizeProperty, 18d);
            oos.SetValue(Span.TextColorProperty, Microsoft.Maui.Graphics.Colors.Blue);
            oos.SetValue(Span.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.Bold);
            oos.SetValue(Span.FontFamilyProperty, "digital7");
            oou.Spans.Add(oos);
            oot.SetValue(Span.TextProperty, "  점 획득");
            oot.SetValue(Span.FontSizeProperty, 12d);
            oot.SetValue(Span.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black);
            oot.SetValue(Span.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.None);
            oou.Spans.Add(oot);
            oov.SetValue(Label.FormattedTextProperty, oou);
            oow.Children.Add(oov);
            oox.Children.Add(oow);
            ooy.Children.Add(oox);
            ooz.Children.Add(ooy);
            opm.Children.Add(ooz);
            // The right side panel occupies column 2 and is shown only when RightSideViewEnable is
            // true, collapsing its Auto column otherwise.
            opl.SetValue(Grid.ColumnProperty, 2);
            opa.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            opa.Path = "RightSideViewEnable";
            opa.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, bool>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.RightSideViewEnable, true),
            null
            ,null
            );
            object oqo = ((IMarkupExtension<BindingBase>)opa).ProvideValue(null);
            opl.SetBinding(VisualElement.IsVisibleProperty, (BindingBase)oqo);
            // Start alignment keeps the right panel against the body column, mirroring
            // EndAndExpand on the left panel.
            opl.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
            opl.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            ((DefinitionCollection<RowDefinition>)opl.GetValue(Grid.RowDefinitionsProperty)).Add(opb);
            opc.SetValue(RowDefinition.HeightProperty, GridLength.Auto);
            ((DefinitionCollection<RowDefinition>)opl.GetValue(Grid.RowDefinitionsProperty)).Add(opc);
            opd.SetValue(RowDefinition.HeightProperty, GridLength.Auto);
            ((DefinitionCollection<RowDefinition>)opl.GetValue(Grid.RowDefinitionsProperty)).Add(opd);
            ope.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            ope.Path = "HasRightShareButton";
            ope.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, bool>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.HasRightShareButton, true),
            null
            ,null
            );
            object oqp = ((IMarkupExtension<BindingBase>)ope).ProvideValue(null);
            // The right share button repeats the left one's look and size and sends the same
            // command and ShareCommandParamData. HasRightShareButton controls its visibility on
            // its own.
            oph.SetBinding(VisualElement.IsVisibleProperty, (BindingBase)oqp);
            oph.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            oph.SetValue(ButtonBase.ImageAlignmentProperty, Syncfusion.Maui.Core.Alignment.Top);
            oph.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            oph.SetValue(ButtonBase.ShowIconProperty, true);
            oph.SetValue(View.MarginProperty, new Thickness(0d));
            oph.SetValue(Syncfusion.Maui.Buttons.SfButton.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black);
            oph.SetValue(ButtonBase.ImageSourceProperty, Microsoft.Maui.Controls.ImageSource.FromFile("talk_w_24.png"));
            oph.SetValue(Syncfusion.Maui.Buttons.SfButton.CornerRadiusProperty, new Microsoft.Maui.CornerRadius(16d));
            oph.SetValue(VisualElement.WidthRequestProperty, 32d);
            oph.SetValue(VisualElement.HeightRequestProperty, 32d);
            oph.SetValue(VisualElement.BackgroundColorProperty, new Microsoft.Maui.Graphics.Color(0.43529412f, 0.654902f, 0.7176471f, 1f));
            oph.SetValue(Syncfusion.Maui.Buttons.SfButton.BackgroundProperty, new Microsoft.Maui.Controls.SolidColorBrush(new Microsoft.Maui.Graphics.Color(0.43529412f, 0.654902f, 0.7176471f, 1f)));
            oph.SetValue(ButtonBase.EnableRippleEffectProperty, true);
            opf.Path = "MDXItemCommand";
            opf.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, System.Windows.Input.ICommand>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.MDXItemCommand, true),            (tsource,tvalue) => tsource.MDXItemCommand = tvalue
            
            ,new Tuple<Func<ChatPELTAVIAViewItem, object>, string>[] {
                new (static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => tsource, "MDXItemCommand"),
            }
            );
            object oqq = ((IMarkupExtension<BindingBase>)opf).ProvideValue(null);
            oph.SetBinding(ButtonBase.CommandProperty, (BindingBase)oqq);
            opg.Path = "ShareCommandParamData";
            opg.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, TalmeRix.CommandParamData>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.ShareCommandParamData, true),            (tsource,tvalue) => tsource.ShareCommandParamData = tvalue
            
            ,new Tuple<Func<ChatPELTAVIAViewItem, object>, string>[] {
                new (static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => tsource, "ShareCommandParamData"),
            }
            );
            object oqr = ((IMarkupExtension<BindingBase>)opg).ProvideValue(null);
            oph.SetBinding(ButtonBase.CommandParameterProperty, (BindingBase)oqr);
            oph.SetValue(ButtonBase.ImageSizeProperty, 24d);
            opl.Children.Add(oph);
            // The right timestamp is shown when IsPeer is true, the reverse of the left timestamp,
            // which uses the inverted converter.
            opk.SetValue(Grid.RowProperty, 2);
            opi.Mode = Microsoft.Maui.Controls.BindingMode.OneTime;
            opi.Path = "IsPeer";
            opi.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, bool>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.IsPeer, true),
            null
            ,null
            );
            object oqs = ((IMarkupExtension<BindingBase>)opi).ProvideValue(null);
            opk.SetBinding(VisualElement.IsVisibleProperty, (BindingBase)oqs);
            opj.Mode = Microsoft.Maui.Controls.BindingMode.OneWay;
            opj.Path = "TimeStamp";
            opj.TypedBinding = new Microsoft.Maui.Controls.Internals.TypedBinding<ChatPELTAVIAViewItem, string>(
            static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => (tsource.TimeStamp, true),
            null
            
            ,new Tuple<Func<ChatPELTAVIAViewItem, object>, string>[] {
                new (static (global::TalmeRix.Views.ChatPELTAVIAViewItem tsource) => tsource, "TimeStamp"),
            }
            );
            object oqt = ((IMarkupExtension<BindingBase>)opj).ProvideValue(null);
            opk.SetBinding(Label.TextProperty, (BindingBase)oqt);
            opk.SetValue(Label.FontSizeProperty, 11d);
            opk.SetValue(Label.TextColorProperty, Microsoft.Maui.Graphics.Colors.Black);
            opl.Children.Add(opk);
            opm.Children.Add(opl);
            // The root grid is returned with no binding context. Its bindings take values only
            // once the caller sets a ChatPELTAVIAViewItem as the context, and the OneTime ones
            // read that item at that moment.
            return opm;
        }
    }
}
