/*
 * Builds a block-grid user interface from a tree of descriptor items and later finds and restyles
 * views inside the grids it built. StartAXIUI creates a fixed descriptor tree (root, layer,
 * surface, components) and stores it in _data. It then reads the block counts and each component's
 * position strings back out and places one component view per descriptor on a star-sized grid.
 * Each view's binding context carries the shared command and a parameter tagged with the
 * descriptor's Guid. The lookup methods walk the same three levels of nested grids to find a view
 * by descriptor name, content type, ViewIndex or Guid. UpdateAXUI resizes the second-level grids
 * to fixed cell sizes and adds a shadow to every item.
 */
using TalmeRix.AXIUI.AXIUIComponents;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using DravaRen.Data;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
namespace TalmeRix.AXIUI {
    public class AXIUIFrameManager
    {
        /// <summary>
        /// Lazy in its default thread-safety mode runs the factory once, on the first read of
        /// Instance, so every caller of Instance shares one manager and one _data.
        /// </summary>
        private static readonly Lazy<AXIUIFrameManager> instanceHolder =
            new Lazy<AXIUIFrameManager>(() => new AXIUIFrameManager());


        /// <summary>
        /// Shared instance. The constructor is public as well, so a separately constructed manager
        /// has its own _data and block counts, independent of this one.
        /// </summary>
        public static AXIUIFrameManager Instance => instanceHolder.Value;
        private const int _basepixel = 10;
        private int _axiuibasepixel = 50;
        /// <summary>
        /// Descriptor tree that was last built by StartAXIUI or deserialized from JSON. BuildUI and
        /// FindDataItem read it, so it stays null until one of the StartAXIUI overloads has run.
        /// </summary>
        private DataItem? _data;

        public AXIUIFrameManager()
        {
            
        }

        /// <summary>
        /// Makes an empty grid with heightcount star rows and widthcount star columns. Only the
        /// counts affect the result; the cell sizes come from the star sizing or from a later
        /// UpdateAXUI call.
        /// </summary>
        private AXIUIGrid CreateLayer(double uiwidth, double uiheight, double widthcount, double heightcount)
        {
            AXIUIGrid ds = new AXIUIGrid();
            {
                // Centered rather than filled, so the layer grid takes its own measured size and
                // sits in the middle of its parent.
                ds.VerticalOptions = LayoutOptions.Center;
                ds.HorizontalOptions = LayoutOptions.Center;   
                // Zero spacing keeps block coordinates exact: a view spanning 8 columns covers
                // exactly 8 cell widths, with no gaps between them.
                ds.RowSpacing = 0;
                ds.ColumnSpacing = 0;
            }
            AXIUIGrid uig = ds;

            uig.RowDefinitions = new RowDefinitionCollection();

            // The count is a double and is compared with `<`, so a fractional count rounds up. For
            // heightcount 2.5 the loop runs for iy = 0, 1 and 2 and creates 3 rows. A count of 0
            // or less creates no rows.
            for (int iy = 0; iy < heightcount; iy++)
            {
                // Every row gets GridLength.Star, so the rows share the available height equally.
                // With 40 rows and 800 units of height, each row is 20 units high.
                uig.RowDefinitions.Add(
                        new RowDefinition
                        {
                            Height = GridLength.Star
                        });
            }

            uig.ColumnDefinitions = new ColumnDefinitionCollection();
            for (int ix = 0; ix < widthcount; ix++)
            {
                uig.ColumnDefinitions.Add(
                   new ColumnDefinition
                   {
                       Width = GridLength.Star
                   });
            }

            return uig;
        }

        /// <summary>
        /// Column and row counts of the most recent layout. StartAXIUI sets them from the root
        /// descriptor's WidthDesignBlockCount and HeightDesignBlockCount (20 and 40 in the built
        /// tree).
        /// </summary>
        public int WidthBlockCount { get; set; }
        public int HeightBlockCount { get; set; }

        /// <summary>
        /// Finds the BlockContent of the first view that meets three tests. The view's Data name
        /// must equal componetname, its content's runtime type name must equal objname, and its
        /// ViewIndex must equal indexstring when one is given. For example, with componetname
        /// "ShowGroupBlockComponent", objname "AIBookContentItemView" and indexstring "2", it
        /// returns the AIBookContentItemView built for the descriptor whose ViewIndex is "2".
        /// </summary>
        public object? GetAXUI(Grid root, string componetname, string objname, string? indexstring = null)
        {
            // Each child of root, and each child of those children, is cast directly to AXIUIGrid.
            // A view of any other type at either of these two levels throws InvalidCastException.
            // Views are only tested at the third level.
            foreach (View uiview in root.Children)
            {
                AXIUIGrid? ggridview = (AXIUIGrid)uiview;
                foreach (View gridview in ggridview.Children)
                {
                    AXIUIGrid? gridAXIUIGrid = (AXIUIGrid)gridview;
                    foreach(View view in gridAXIUIGrid.Children)
                    {
                        View axiuiview = (View)view;
                        // The `as` casts yield null for views that do not implement
                        // IAXIUIComponent or whose binding context is not an AXIUIItem. Only views
                        // with an AXIUIItem go on to the name test.
                        IAXIUIComponent? componet = axiuiview as IAXIUIComponent;
                        AXIUIItem? axiuiitem = axiuiview?.BindingContext as AXIUIItem;
                        if (axiuiitem != null)
                        {
                            // Data is the descriptor that StartAXIUI assigned to the view, so
                            // componetname is matched against descriptor names such as
                            // "ShowGroupBlockComponent" or "IconBlockComponent".
                            if (componetname == componet.Data?.Name)
                            {
                                // Matches the short runtime type name of the content object. Views
                                // built without BlockContent give null here and never match.
                                if (axiuiitem.BlockContent?.GetType().Name == objname)
                                {
                                    // ViewIndex is stored as a string on the descriptor. It is
                                    // read as a string and compared as a string, so "2" matches
                                    // but "02" does not.
                                    string? viewindex = componet.Data.Properties.Get("ViewIndex") as string;
                                    // With no index given, the first match in traversal order
                                    // wins. In the tree StartAXIUI builds, that is the show group
                                    // with ViewIndex "0", because its descriptor was added before
                                    // the other three.
                                    if(string.IsNullOrEmpty(indexstring))
                                    {
                                        return axiuiitem.BlockContent;
                                    }
                                    else
                                    {
                                        // Ordinal string equality. A view whose index differs is
                                        // skipped, and the search continues with the next child
                                        // instead of returning.
                                        if(viewindex==indexstring)
                                        {
                                            return axiuiitem.BlockContent;
                                        }
                                    }

                                }
                            }
                        }

                    }
                }

            }
            // Null means no view at any of the three levels passed all the tests.
            return null;
        }

        /// <summary>
        /// Walks the same three levels, with the same AXIUIGrid casts, and returns the AXIUIItem
        /// binding context itself rather than its BlockContent. The first third-level view with an
        /// AXIUIItem context is returned.
        /// </summary>
        public object? GetAXUI(Grid root, string componetname)
        {
            foreach (View uiview in root.Children)
            {
                AXIUIGrid? ggridview = (AXIUIGrid)uiview;
                foreach (View gridview in ggridview.Children)
                {
                    AXIUIGrid? gridAXIUIGrid = (AXIUIGrid)gridview;
                    foreach (View view in gridAXIUIGrid.Children)
                    {
                        AXIUIItem? axiuiitem = ((View)view).BindingContext as AXIUIItem;
                        if (axiuiitem != null)
                        {
                            // Returns as soon as any AXIUIItem is found, so the result depends
                            // only on child order. Layers and blocks added earlier come first.
                            return axiuiitem;
                        }

                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Finds the binding context of the view whose descriptor Guid equals guid. The Guid
        /// travels in AXIUICommandParam, so a command handler can pass the Guid it received here to
        /// get back the item that raised the command.
        /// </summary>
        public AXIUIItem? GetAXUIbyGuid(Grid root, string guid)
        {
            foreach (View uiview in root.Children)
            {
                AXIUIGrid? ggridview = (AXIUIGrid)uiview;
                foreach (View gridview in ggridview.Children)
                {
                    AXIUIGrid? gridAXIUIGrid = (AXIUIGrid)gridview;
                    foreach (View view in gridAXIUIGrid.Children)
                    {
                        View axiuiview = (View)view;
                        IAXIUIComponent? component = axiuiview as IAXIUIComponent;
                        AXIUIItem? axiuiitem = axiuiview?.BindingContext as AXIUIItem;
                        if (axiuiitem != null)
                        {
                            // Plain string equality is case-sensitive. StartAXIUI stores Guids in
                            // upper case with hyphens, so a lower-case form of the same Guid does
                            // not match.
                            if (component?.Data.Guid == guid)
                            {
                                return axiuiitem;
                            }
                        }

                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Switches each second-level grid from star sizing to fixed cell sizes and gives every
        /// item a shadow. The width and height arguments are per cell, not for the whole grid.
        /// </summary>
        public void UpdateAXUI(Grid root, double width, double height)
        {
            foreach (View uiview in root.Children)
            {
                AXIUIGrid? ggridview = (AXIUIGrid)uiview;
                foreach (View gridview in ggridview.Children)
                {
                    AXIUIGrid? gridAXIUIGrid = (AXIUIGrid)gridview;
                    foreach (ColumnDefinition Column in gridAXIUIGrid.ColumnDefinitions)
                    {
                        // A double converts to an absolute GridLength. With width 30 and 20
                        // columns the grid becomes 600 units wide, whatever space its parent
                        // offers.
                        Column.Width = width;
                    }
                    foreach (RowDefinition Row in gridAXIUIGrid.RowDefinitions)
                    {
                        Row.Height = height;
                    }
                    string? debugtxt;
                    foreach (View view in gridAXIUIGrid.Children)
                    {
                        View axiuiview = (View)view;
                        // Writes each third-level view's type and binding-context type to the
                        // trace listeners, one line per view, before the shadow is applied.
                        debugtxt = $"{axiuiview.GetType().Name} {axiuiview.BindingContext?.GetType().Name}";
                        Trace.WriteLine(debugtxt);
                        if (axiuiview.BindingContext is AXIUIItem axiuiitem)
                        {
                            // A new Shadow is made for each item, so no two items share one Shadow
                            // instance. Each shadow is black, offset 4 right and 4 down, with
                            // radius 4 and opacity 0.8.
                            Shadow shadow = new Shadow()
                            {
                                Brush = Colors.Black,
                                Offset = new Point(4, 4),
                                Radius = 4,
                                Opacity = 0.8f
                            };
                            // CurrentShadow is a property of the binding context, so the view
                            // receives the shadow through its bindings rather than through a
                            // direct assignment here.
                            axiuiitem.CurrentShadow = shadow;
                        }

                    }
                }

            }

        }

        /// <summary>
        /// Builds the fixed descriptor tree, stores it in _data, and then reads it back to create
        /// the visual tree. The root grid it returns holds a background layer first and then one
        /// block grid per layer descriptor. Every view created shares the same command.
        /// </summary>
        public object? StartAXIUI(DataItem data, ICommand command, double width, double height)
        {
            // Each descriptor gets a fresh Guid in upper-case "D" format, for example 8-4-4-4-12
            // hex digits with hyphens. GetAXUIbyGuid depends on this exact form.
            DataItem axiuiroot = new DataItem()
            {
                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                Name = "AXIUIFramework",
                Properties = new Properties(),
                Items = new List<DataItem>()
            };

            // Layout numbers are stored as strings and parsed back with int.Parse later. A value
            // that is not numeric would throw FormatException during the build. The grid is 20
            // blocks wide and 40 blocks high.
            axiuiroot.Properties.Set<string>("BasePixelSize", "50");
            axiuiroot.Properties.Set<string>("WidthDesignBlockCount", "20");
            axiuiroot.Properties.Set<string>("HeightDesignBlockCount", "40");

            // The layer holds one surface, and the surface holds the component descriptors. The
            // build loop places children in the order they are added to surftemitem.Items, so
            // later blocks are drawn above earlier ones where cells overlap.
            DataItem layeritem = new DataItem()
            {
                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                Name = "AXIUILayer",
                Properties = new Properties(),
                Items = new List<DataItem>()
            };
            DataItem surftemitem = new DataItem()
            {
                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                Name = "AXIUISurface",
                Properties = new Properties(),
                Items = new List<DataItem>()
            };
            ////////////////////////////
            DataItem titleitem = new DataItem()
            {
                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                Name = "TitleBlockComponent",
                Properties = new Properties(),
                Items = new List<DataItem>()
            };
            // Positions are zero-based cell indexes with spans. Starting at column 2, row 2, with
            // a span of 8 by 4, the title covers columns 2–9 and rows 2–5.
            titleitem.Properties.Set<string>("GroupName", $"TitleView");
            titleitem.Properties.Set<string>("StartXBlockPos", "2");
            titleitem.Properties.Set<string>("StartYBlockPos", "2");
            titleitem.Properties.Set<string>("XBlockWidth", "8");
            titleitem.Properties.Set<string>("YBlockHeight", "4");
            titleitem.Properties.Set<string>("CommandParam", $"OpenTitleInfo");
            titleitem.Properties.Set<string>("TitleText", "Best AI CPR Curator");
            titleitem.Properties.Set<string>("DescriptionText", "EvvaZo Tranining Curator");
            surftemitem.Items.Add(titleitem);
            /////////////////////////

            DataItem showgrpaxiitemBig = new DataItem()
            {
                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                Name = "ShowGroupBlockComponent",
                Properties = new Properties(),
                Items = new List<DataItem>()
            };
            // The ControlObject value picks the content class in the build switch. Here it leads
            // to a ShowGroupBlockComponentView holding a new AIBookContentItemView, covering
            // columns 7–14 and rows 5–12.
            showgrpaxiitemBig.Properties.Set<string>("GroupName", $"PELTAVIABookViewShowGroup");
            showgrpaxiitemBig.Properties.Set<string>("ControlKind", "ShowGroup");
            showgrpaxiitemBig.Properties.Set<string>("ControlObject", "AIBookContentItemView");
            showgrpaxiitemBig.Properties.Set<string>("ViewMode", "Large");
            // ViewIndex values 0 to 3 tell the four show groups apart, since they share the name,
            // group and ControlObject. GetAXUI needs the index to reach any of them but the first.
            showgrpaxiitemBig.Properties.Set<string>("ViewIndex", "0");
            showgrpaxiitemBig.Properties.Set<string>("StartXBlockPos", "7");
            showgrpaxiitemBig.Properties.Set<string>("StartYBlockPos", "5");
            showgrpaxiitemBig.Properties.Set<string>("XBlockWidth", "8");
            showgrpaxiitemBig.Properties.Set<string>("YBlockHeight", "8");
            showgrpaxiitemBig.Properties.Set<string>("CommandParam", $"ShowMostActiveContent");
            surftemitem.Items.Add(showgrpaxiitemBig);
            /////////////////////////

            DataItem showgrpaxiitemMIni1 = new DataItem()
            {
                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                Name = "ShowGroupBlockComponent",
                Properties = new Properties(),
                Items = new List<DataItem>()
            };
            // This block covers columns 7–10 and rows 1–4, so it shares cells with the title
            // (columns 2–9, rows 2–5). Because it is added later, it is drawn above the title in
            // those cells.
            showgrpaxiitemMIni1.Properties.Set<string>("GroupName", $"PELTAVIABookViewShowGroup");
            showgrpaxiitemMIni1.Properties.Set<string>("ControlKind", "Small");
            showgrpaxiitemMIni1.Properties.Set<string>("ControlObject", "AIBookContentItemView");
            showgrpaxiitemMIni1.Properties.Set<string>("ViewMode", "Large");
            showgrpaxiitemMIni1.Properties.Set<string>("ViewIndex", "1");
            showgrpaxiitemMIni1.Properties.Set<string>("StartXBlockPos", "7");
            showgrpaxiitemMIni1.Properties.Set<string>("StartYBlockPos", "1");
            showgrpaxiitemMIni1.Properties.Set<string>("XBlockWidth", "4");
            showgrpaxiitemMIni1.Properties.Set<string>("YBlockHeight", "4");
            showgrpaxiitemMIni1.Properties.Set<string>("CommandParam", $"ShowActiveContent");
            surftemitem.Items.Add(showgrpaxiitemMIni1);
            /////////////////////////
            DataItem showgrpaxiitemMIni2 = new DataItem()
            {
                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                Name = "ShowGroupBlockComponent",
                Properties = new Properties(),
                Items = new List<DataItem>()
            };
            showgrpaxiitemMIni2.Properties.Set<string>("GroupName", $"PELTAVIABookViewShowGroup");
            showgrpaxiitemMIni2.Properties.Set<string>("ControlKind", "ShowGroup");
            showgrpaxiitemMIni2.Properties.Set<string>("ControlObject", "AIBookContentItemView");
            showgrpaxiitemMIni2.Properties.Set<string>("ViewMode", "Small");
            showgrpaxiitemMIni2.Properties.Set<string>("ViewIndex", "2");
            // Starting at column 3, row 9, with a span of 4 by 4, this block covers columns 3–6
            // and rows 9–12, to the left of the large show group.
            showgrpaxiitemMIni2.Properties.Set<string>("StartXBlockPos", "3");
            showgrpaxiitemMIni2.Properties.Set<string>("StartYBlockPos", "9");
            showgrpaxiitemMIni2.Properties.Set<string>("XBlockWidth", "4");
            showgrpaxiitemMIni2.Properties.Set<string>("YBlockHeight", "4");
            showgrpaxiitemMIni2.Properties.Set<string>("CommandParam", $"ShowActiveContent");
            surftemitem.Items.Add(showgrpaxiitemMIni2);

            /////////////////////////
            DataItem showgrpaxiitemMIni3 = new DataItem()
            {
                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                Name = "ShowGroupBlockComponent",
                Properties = new Properties(),
                Items = new List<DataItem>()
            };
            showgrpaxiitemMIni3.Properties.Set<string>("GroupName", $"PELTAVIABookViewShowGroup");
            showgrpaxiitemMIni3.Properties.Set<string>("ControlKind", "ShowGroup");
            showgrpaxiitemMIni3.Properties.Set<string>("ControlObject", "AIBookContentItemView");
            showgrpaxiitemMIni3.Properties.Set<string>("ViewMode", "Small");
            showgrpaxiitemMIni3.Properties.Set<string>("ViewIndex", "3");
            // Starting at column 15, row 9, with a span of 4, this block covers columns 15–18 and
            // rows 9–12, to the right of the large show group.
            showgrpaxiitemMIni3.Properties.Set<string>("StartXBlockPos", "15");
            showgrpaxiitemMIni3.Properties.Set<string>("StartYBlockPos", "9");
            showgrpaxiitemMIni3.Properties.Set<string>("XBlockWidth", "4");
            showgrpaxiitemMIni3.Properties.Set<string>("YBlockHeight", "4");
            showgrpaxiitemMIni3.Properties.Set<string>("CommandParam", $"ShowActiveContent");
            surftemitem.Items.Add(showgrpaxiitemMIni3);
            /////////////////////////

            /////////////////////////
            DataItem icontitemEaseAnim = new DataItem()
            {
                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                Name = "IconBlockComponent",
                Properties = new Properties(),
                Items = new List<DataItem>()
            };
            // A 2 by 2 icon at column 5, row 5, which covers columns 5–6, just left of the large
            // show group's first column. It sets no CoverImage, so its item's CoverImage is null.
            icontitemEaseAnim.Properties.Set<string>("GroupName", $"IconCommandButton");
            icontitemEaseAnim.Properties.Set<string>("ControlKind", "CommandButton");
            icontitemEaseAnim.Properties.Set<string>("StartXBlockPos", "5");
            icontitemEaseAnim.Properties.Set<string>("StartYBlockPos", "5");
            icontitemEaseAnim.Properties.Set<string>("XBlockWidth", "2");
            icontitemEaseAnim.Properties.Set<string>("YBlockHeight", "2");
            icontitemEaseAnim.Properties.Set<string>("CommandParam", $"IconSelect");
            surftemitem.Items.Add(icontitemEaseAnim);
            ////////////////////////////
            ////////////////////////////

            DataItem menutitem = new DataItem()
            {
                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                Name = "IconBlockComponent",
                Properties = new Properties(),
                Items = new List<DataItem>()
            };
            // This icon sends CommandParam "MenuIconSelect", while the other two icons both send
            // "IconSelect". For those two, only the Guid in AXIUICommandParam tells the handler
            // which one was pressed.
            menutitem.Properties.Set<string>("GroupName", $"IconCommandButton");
            menutitem.Properties.Set<string>("ControlKind", "CommandButton");
            menutitem.Properties.Set<string>("StartXBlockPos", "17");
            menutitem.Properties.Set<string>("StartYBlockPos", "7");
            menutitem.Properties.Set<string>("XBlockWidth", "2");
            menutitem.Properties.Set<string>("YBlockHeight", "2");
            menutitem.Properties.Set<string>("CommandParam", $"MenuIconSelect");
            menutitem.Properties.Set<string>("CoverImage", "menu_b_50.jpg");
            surftemitem.Items.Add(menutitem);

            DataItem favortitemItems = new DataItem()
            {
                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                Name = "IconBlockComponent",
                Properties = new Properties(),
                Items = new List<DataItem>()
            };
            favortitemItems.Properties.Set<string>("GroupName", $"IconCommandButton");
            favortitemItems.Properties.Set<string>("ControlKind", "CommandButton");
            // Placed at column 7, row 13, just below the large show group, which ends at row 12.
            // It covers columns 7–8 and rows 13–14.
            favortitemItems.Properties.Set<string>("StartXBlockPos", "7");
            favortitemItems.Properties.Set<string>("StartYBlockPos", "13");
            favortitemItems.Properties.Set<string>("XBlockWidth", "2");
            favortitemItems.Properties.Set<string>("YBlockHeight", "2");
            favortitemItems.Properties.Set<string>("CommandParam", $"IconSelect");
            surftemitem.Items.Add(favortitemItems);
            /////////////////////////////////

            DataItem annoitem = new DataItem()
            {
                Guid = System.Guid.NewGuid().ToString().ToUpper(),
                Name = "AnnotationBlockComponent",
                Properties = new Properties(),
                Items = new List<DataItem>()
            };
            // The annotation covers columns 11–18 and rows 1–3. Its cover image, title and
            // description are copied into the binding context by the AnnotationBlockComponent case
            // below.
            annoitem.Properties.Set<string>("GroupName", $"IconCommandButton");
            annoitem.Properties.Set<string>("ControlKind", "CommandButton");
            annoitem.Properties.Set<string>("StartXBlockPos", "11");
            annoitem.Properties.Set<string>("StartYBlockPos", "1");
            annoitem.Properties.Set<string>("XBlockWidth", "8");
            annoitem.Properties.Set<string>("YBlockHeight", "3");
            annoitem.Properties.Set<string>("CommandParam", $"IconSelect");
            annoitem.Properties.Set<string>("CoverImage", "evvazo.png");
            annoitem.Properties.Set<string>("TitleText", "CPR 교육 키오스크");
            annoitem.Properties.Set<string>("DescriptionText", "CPR 교육을 위한 최고의 CPR 교육 장치입니다. 교육 영상을 시정하고, 체험을 통헤 직접 마케킹을 동작시켜보고, 최종으로 측정을 통해 점수를 확인하세요");

            surftemitem.Items.Add(annoitem);
            ////////////////////////////

            layeritem.Items.Add(surftemitem);
            // Completes the chain root → layer → surface. Only this one layer and surface exist,
            // so the build loop below creates exactly one block grid.
            axiuiroot.Items.Add(layeritem);

            // The tree is stored before the layout code runs, because that code reads every value
            // back from _data rather than from the local variables.
            _data = axiuiroot;
            // The outer grid fills its parent. The background layer and the block grid are both
            // added to its single cell, so the block grid is laid over the background.
            AXIUIGrid rootui = new AXIUIGrid();
            {
                rootui.VerticalOptions = LayoutOptions.Fill;
                rootui.HorizontalOptions = LayoutOptions.Fill;
            }
            AXIUIGrid uig = rootui;
            // A single image fills the space and is cropped to keep its aspect ratio. It sits
            // inside a Border, which sits inside two nested AXIUIGrids, so the lookup methods can
            // cast both levels to AXIUIGrid.
            Image rootimg = new Image()
            {
                Source = "bk2.jpg",
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Aspect = Aspect.AspectFill
            };
            Border rootborder = new Border
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Content = rootimg
            };

            // The background is added to the outer grid before any block grid. Children added
            // later to a Grid are drawn above earlier ones, so this keeps it underneath.
            AXIUIGrid lyr = new AXIUIGrid();
            AXIUIGrid bkgrid = new AXIUIGrid();
            bkgrid.Children.Add(rootborder);
            lyr.Children.Add(bkgrid);
            uig.Children.Add(lyr);

            int.Parse(_data.Properties.Get("BasePixelSize") as string);
            // The counts come back from the string properties: 20 columns and 40 rows for the tree
            // built above.
            int basexwidth = int.Parse(_data.Properties.Get("WidthDesignBlockCount") as string);
            int baseywidth = int.Parse(_data.Properties.Get("HeightDesignBlockCount") as string);

            // Published so callers can work out cell sizes for UpdateAXUI, for example a
            // 600-unit-wide area divided by 20 gives 30 per column.
            WidthBlockCount = basexwidth;
            HeightBlockCount = baseywidth;
            // Layers are only built under a root named "AXIUIFramework". Any other root name
            // leaves the returned grid with just the background.
            if (_data.Name == "AXIUIFramework")
            {
                foreach (DataItem item in _data.Items)
                {
                    if (item.Name == "AXIUILayer")
                    {
                        // One block grid per layer descriptor, with 20 by 40 star cells. Its first
                        // two arguments are passed as 0.
                        AXIUIGrid gredal = CreateLayer(0, 0, basexwidth, baseywidth);
                        // Only the first child of each layer is treated as a surface. Any further
                        // surfaces in the same layer get no views.
                        DataItem? surfaceitem = item.Items.FirstOrDefault();
                        if (surfaceitem != null)
                        {
                            foreach (DataItem item1 in surfaceitem.Items)
                            {
                                // A missing position or span falls back to 0. A stored value must
                                // be a string of digits, or int.Parse throws.
                                int startxblockpos = (item1.Properties.Get("StartXBlockPos") != null) ?
                                                    int.Parse(item1.Properties.Get("StartXBlockPos") as string) : 0;
                                int startyblockpos = (item1.Properties.Get("StartYBlockPos") != null) ?
                                                    int.Parse(item1.Properties.Get("StartYBlockPos") as string) : 0;
                                int xblockwidth = (item1.Properties.Get("XBlockWidth") != null) ?
                                                    int.Parse(item1.Properties.Get("XBlockWidth") as string) : 0;
                                int yblockheight = (item1.Properties.Get("YBlockHeight") != null) ?
                                                    int.Parse(item1.Properties.Get("YBlockHeight") as string) : 0;
                                // Both values go into every view's AXIUICommandParam together with
                                // the descriptor Guid. None of the descriptors above sets
                                // CommandParamOption, so it stays null.
                                string? commandparam = item1.Properties.Get("CommandParam") as string;
                                string? commandparamoption = item1.Properties.Get("CommandParamOption") as string;
                                // Colors are parsed from strings when present. Without a value,
                                // the stroke and background default to white and the thickness to
                                // 0.
                                Color strokecolor = (item1.Properties.Get("Stroke") != null) ?
                                                    Color.Parse(item1.Properties.Get("Stroke") as string) : Colors.White;
                                int strokethickness = (item1.Properties.Get("StrokeThickness") != null) ?
                                             int.Parse(item1.Properties.Get("StrokeThickness") as string) : 0;

                                Color backgroundcolor = (item1.Properties.Get("BackgroundColor") != null) ?
                                                    Color.Parse(item1.Properties.Get("BackgroundColor") as string) : Colors.White;
                                // Image and text values stay null when they are not set. Each case
                                // below chooses which of them to copy into its binding context.
                                string? coverimage = item1.Properties.Get("CoverImage") as string;
                                string? coverimagemode = item1.Properties.Get("CoverImageMode") as string;
                                string? coverimagelocation = item1.Properties.Get("CoverImageLocation") as string;

                                string? titletext = item1.Properties.Get("TitleText") as string;
                                string? descriptiontext = item1.Properties.Get("DescriptionText") as string;
                                string? controlobject = item1.Properties.Get("ControlObject") as string;
                                // The descriptor name chooses the view class. A name that matches
                                // no case, or a case with an empty body, adds no view for that
                                // descriptor.
                                switch (item1.Name)
                                {
                                    case "CommandBlockComponent":
                                        {
                                            // Every view gets the descriptor as Data (used by the
                                            // name lookups), its Guid, and a binding context
                                            // holding the shared command, its own command
                                            // parameter and its texts. The shadow starts as null
                                            // until UpdateAXUI sets one.
                                            View bubtn = new CommandBlockComponentView()
                                            {
                                                Guid = item1.Guid,
                                                Data = item1,
                                                BindingContext = new AXIUIItem()
                                                {
                                                    Command = command,
                                                    CommandParam = new AXIUICommandParam() { Guid = item1.Guid, CommandParam = commandparam, CommandParamOption = commandparamoption },
                                                    TitleText = titletext,
                                                    DescriptionText = descriptiontext,
                                                    CoverImage = coverimage,
                                                    CurrentShadow = null
                                                }
                                            };
                                            gredal.Children.Add(bubtn);
                                            // Grid placement uses the parsed block values directly
                                            // as column, column span, row and row span.
                                            Grid.SetColumn(bubtn, startxblockpos);
                                            Grid.SetColumnSpan(bubtn, xblockwidth);
                                            Grid.SetRow(bubtn, startyblockpos);
                                            Grid.SetRowSpan(bubtn, yblockheight);
                                            break;
                                        }
                                    case "ListViewBlockComponent":
                                        {
                                            // Only "CPREvalResultItemListView" gets embedded
                                            // content. Any other ControlObject, including null,
                                            // creates the list view without BlockContent.
                                            switch (controlobject)
                                            {
                                                case "CPREvalResultItemListView":
                                                    {
                                                        View bubtn = new ListViewBlockComponentView()
                                                        {
                                                            Guid = item1.Guid,
                                                            Data = item1,
                                                            BindingContext = new AXIUIItem()
                                                            {
                                                                Command = command,
                                                                CommandParam = new AXIUICommandParam() { Guid = item1.Guid, CommandParam = commandparam, CommandParamOption = commandparamoption },
                                                                BlockContent = new CPREvalResultItemListView(),
                                                                TitleText = titletext,
                                                                DescriptionText = descriptiontext,
                                                                CurrentShadow = null
                                                            }
                                                        };
                                                        gredal.Children.Add(bubtn);
                                                        Grid.SetColumn(bubtn, startxblockpos);
                                                        Grid.SetColumnSpan(bubtn, xblockwidth);
                                                        Grid.SetRow(bubtn, startyblockpos);
                                                        Grid.SetRowSpan(bubtn, yblockheight);
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        // Without BlockContent, GetAXUI's type-name test can
                                                        // never match this view. Only the Guid and name-only
                                                        // lookups can find it.
                                                        View bubtn = new ListViewBlockComponentView()
                                                        {
                                                            Guid = item1.Guid,
                                                            Data = item1,
                                                            BindingContext = new AXIUIItem()
                                                            {
                                                                Command = command,
                                                                CommandParam = new AXIUICommandParam() { Guid = item1.Guid, CommandParam = commandparam, CommandParamOption = commandparamoption },
                                                                TitleText = titletext,
                                                                DescriptionText = descriptiontext,
                                                                CurrentShadow = null
                                                            }
                                                        };
                                                        gredal.Children.Add(bubtn);
                                                        Grid.SetColumn(bubtn, startxblockpos);
                                                        Grid.SetColumnSpan(bubtn, xblockwidth);
                                                        Grid.SetRow(bubtn, startyblockpos);
                                                        Grid.SetRowSpan(bubtn, yblockheight);
                                                        break;

                                                    }
                                            }

                                            break;
                                        }
                                    case "ShowGroupBlockComponent":
                                        {
                                            // Four show-group variants: three embed a new content
                                            // view whose class matches the ControlObject string,
                                            // and the default case embeds none. All four show
                                            // groups in the built tree use
                                            // "AIBookContentItemView".
                                            switch (controlobject)
                                            {
                                                case "AIBookContentItemView":
                                                    {
                                                        // A new content instance is created for each
                                                        // descriptor, so the four show groups hold four
                                                        // separate AIBookContentItemView objects. GetAXUI
                                                        // returns the one picked by ViewIndex.
                                                        View bubtn = new ShowGroupBlockComponentView()
                                                        {
                                                            Guid = item1.Guid,
                                                            Data = item1,
                                                            BindingContext = new AXIUIItem()
                                                            {
                                                                Command = command,
                                                                CommandParam = new AXIUICommandParam() { Guid = item1.Guid, CommandParam = commandparam, CommandParamOption = commandparamoption },
                                                                BlockContent = new AIBookContentItemView(),
                                                                TitleText = titletext,
                                                                DescriptionText = descriptiontext,
                                                                CurrentShadow = null
                                                            }
                                                        };
                                                        gredal.Children.Add(bubtn);
                                                        Grid.SetColumn(bubtn, startxblockpos);
                                                        Grid.SetColumnSpan(bubtn, xblockwidth);
                                                        Grid.SetRow(bubtn, startyblockpos);
                                                        Grid.SetRowSpan(bubtn, yblockheight);
                                                        break;
                                                    }
                                                case "CPREvalResultItemListView":
                                                    {
                                                        View bubtn = new ShowGroupBlockComponentView()
                                                        {
                                                            Guid = item1.Guid,
                                                            Data = item1,
                                                            BindingContext = new AXIUIItem()
                                                            {
                                                                Command = command,
                                                                CommandParam = new AXIUICommandParam() { Guid = item1.Guid, CommandParam = commandparam, CommandParamOption = commandparamoption },
                                                                BlockContent = new CPREvalResultItemListView(),
                                                                TitleText = titletext,
                                                                DescriptionText = descriptiontext,
                                                                CurrentShadow = null
                                                            }
                                                        };
                                                        gredal.Children.Add(bubtn);
                                                        Grid.SetColumn(bubtn, startxblockpos);
                                                        Grid.SetColumnSpan(bubtn, xblockwidth);
                                                        Grid.SetRow(bubtn, startyblockpos);
                                                        Grid.SetRowSpan(bubtn, yblockheight);
                                                        break;
                                                    }
                                                case "CPREvalResultItemView":
                                                    {
                                                        View bubtn = new ShowGroupBlockComponentView()
                                                        {
                                                            Guid = item1.Guid,
                                                            Data = item1,
                                                            BindingContext = new AXIUIItem()
                                                            {
                                                                Command = command,
                                                                CommandParam = new AXIUICommandParam() { Guid = item1.Guid, CommandParam = commandparam, CommandParamOption = commandparamoption },
                                                                BlockContent = new CPREvalResultItemView(),
                                                                TitleText = titletext,
                                                                DescriptionText = descriptiontext,
                                                                CurrentShadow = null
                                                            }
                                                        };
                                                        gredal.Children.Add(bubtn);
                                                        Grid.SetColumn(bubtn, startxblockpos);
                                                        Grid.SetColumnSpan(bubtn, xblockwidth);
                                                        Grid.SetRow(bubtn, startyblockpos);
                                                        Grid.SetRowSpan(bubtn, yblockheight);
                                                        break;
                                                    }
                                                // Reached for an unknown or missing ControlObject.
                                                // The block still shows title and description, but
                                                // it has no content for the type-name lookup.
                                                default:
                                                    {
                                                        View bubtn = new ShowGroupBlockComponentView()
                                                        {
                                                            Guid = item1.Guid,
                                                            Data = item1,
                                                            BindingContext = new AXIUIItem()
                                                            {
                                                                Command = command,
                                                                CommandParam = new AXIUICommandParam() { Guid = item1.Guid, CommandParam = commandparam, CommandParamOption = commandparamoption },
                                                                TitleText = titletext,
                                                                DescriptionText = descriptiontext,
                                                                CurrentShadow = null
                                                            }
                                                        };
                                                        gredal.Children.Add(bubtn);
                                                        Grid.SetColumn(bubtn, startxblockpos);
                                                        Grid.SetColumnSpan(bubtn, xblockwidth);
                                                        Grid.SetRow(bubtn, startyblockpos);
                                                        Grid.SetRowSpan(bubtn, yblockheight);
                                                        break;
                                                    }
                                            }
                                            break;
                                        }
                                    case "IconBlockComponent":
                                        {
                                            // Icons pass null for title and description, so only
                                            // the cover image and the command reach the binding
                                            // context, even if the descriptor sets texts.
                                            View iconx = new IconBlockComponentView()
                                            {
                                                Guid = item1.Guid,
                                                Data = item1,
                                                BindingContext = new AXIUIItem()
                                                {
                                                    Command = command,
                                                    CommandParam = new AXIUICommandParam() { Guid = item1.Guid, CommandParam = commandparam, CommandParamOption = commandparamoption },
                                                    TitleText = null,
                                                    DescriptionText = null,
                                                    CoverImage = coverimage,
                                                    CurrentShadow = null
                                                }
                                            };
                                            gredal.Children.Add(iconx);
                                            Grid.SetColumn(iconx, startxblockpos);
                                            Grid.SetColumnSpan(iconx, xblockwidth);
                                            Grid.SetRow(iconx, startyblockpos);
                                            Grid.SetRowSpan(iconx, yblockheight);

                                            break;
                                        }
                                    case "TitleBlockComponent":
                                        {
                                            // The title view also receives the cover image, which
                                            // stays null for the title descriptor built above.
                                            View titleview = new TitleBlockComponentView()
                                            {
                                                Guid = item1.Guid,
                                                Data = item1,
                                                BindingContext = new AXIUIItem()
                                                {
                                                    Command = command,
                                                    CommandParam = new AXIUICommandParam() { Guid = item1.Guid, CommandParam = commandparam, CommandParamOption = commandparamoption },
                                                    TitleText = titletext,
                                                    DescriptionText = descriptiontext,
                                                    CoverImage = coverimage,
                                                    CurrentShadow = null
                                                }
                                            };
                                            gredal.Children.Add(titleview);
                                            Grid.SetColumn(titleview, startxblockpos);
                                            Grid.SetColumnSpan(titleview, xblockwidth);
                                            Grid.SetRow(titleview, startyblockpos);
                                            Grid.SetRowSpan(titleview, yblockheight);
                                            break;
                                        }
                                    case "AnnotationBlockComponent":
                                        {
                                            // Cover image, title and description all come from the
                                            // annotation descriptor's properties.
                                            View anview = new AnnotationBlockComponentView()
                                            {
                                                Guid = item1.Guid,
                                                Data = item1,
                                                BindingContext = new AXIUIItem()
                                                {
                                                    Command = command,
                                                    CommandParam = new AXIUICommandParam() { Guid = item1.Guid, CommandParam = commandparam, CommandParamOption = commandparamoption },
                                                    TitleText = titletext,
                                                    DescriptionText = descriptiontext,
                                                    CoverImage = coverimage,
                                                    CurrentShadow = null
                                                }
                                            };
                                            gredal.Children.Add(anview);
                                            Grid.SetColumn(anview, startxblockpos);
                                            Grid.SetColumnSpan(anview, xblockwidth);
                                            Grid.SetRow(anview, startyblockpos);
                                            Grid.SetRowSpan(anview, yblockheight);
                                            break;
                                        }

                                    case "SpecificBlockComponent":
                                        {
                                            // ClassName is read from the root descriptor in _data,
                                            // not from the component's own properties. No view is
                                            // added for this case.
                                            string? classname = _data.Properties.Get("ClassName") as string;
                                            if (classname == "CPREvalPanel")
                                            {
                                            }
                                            break;
                                        }
                                    // Accepted as a known name but produces no view, the same as
                                    // an unknown name.
                                    case "ChatPELTAVIAViewBlockComponent":
                                        {
                                            break;

                                        }
                                }
                            }
                            // The block grid is added after the background layer, so it draws over
                            // it. It is centered within the outer grid, which fills its parent.
                            uig.Children.Add(gredal);
                        }
                    }

                }

            }

            // Returns the outer grid as an object. Callers cast it back to a view and pass it as
            // the root argument to GetAXUI, GetAXUIbyGuid or UpdateAXUI.
            return uig;
        }

        /// <summary>
        /// Replaces _data with a descriptor tree read from JSON, dropping any tree StartAXIUI built
        /// before. It returns null and creates no views.
        /// </summary>
        public object? StartAXIUI(string json)
        {
            // DateParseHandling.None keeps date-like JSON strings as plain strings, so property
            // values stay as written. Malformed JSON makes Newtonsoft.Json throw before _data
            // changes.
            _data = JsonConvert.DeserializeObject<DataItem>(json,
                new JsonSerializerSettings
                {
                    DateParseHandling = DateParseHandling.None
                });

            return null;
        }

        /// <summary>
        /// Reads the root descriptor and switches on its name. Both named cases do nothing, and the
        /// root StartAXIUI builds is named "AXIUIFramework", which matches neither case, so the
        /// result is null. A StartAXIUI overload must have set _data first, or reading Name throws
        /// NullReferenceException.
        /// </summary>
        public object? BuildUI(string? guid = null, int index = 0)
        {
            // Called with no arguments, so it always resolves to the root in _data.
            DataItem? finditem = FindDataItem();
            string? buildingname = finditem.Name;
            switch (buildingname)
            {
                case "RootAXIUI":
                    {
                        break;
                    }
                case "AXIUILayer":
                    {
                        break;
                    }
            }
            return null;
        }

        /// <summary>
        /// Returns null for every guid and index.
        /// </summary>
        private DataItem? FindDataItemNext(string guid, int index = 0)
        {
            return null;
        }


        /// <summary>
        /// An empty or null guid means the root: _data is returned as it is. Any other guid is
        /// passed to FindDataItemNext, which returns null, so a non-empty guid yields null.
        /// </summary>
        private DataItem? FindDataItem(string? guid = null, int index = 0)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return _data;
            }

            return FindDataItemNext(guid);
        }
    }
}
