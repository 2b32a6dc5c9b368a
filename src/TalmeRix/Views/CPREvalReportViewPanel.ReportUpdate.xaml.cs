/*
 * A self-bound report panel that turns per-cycle evaluation results into display rows, with each
 * level scaled by 100 and rounded to a whole-number string, and shows four total strings. Callers
 * refresh it through one of the two Update overloads. The parser overload picks between the full
 * list and the CC-only list using the AR run count. The other overload takes precomputed totals
 * and always fills the full list. Every setter here is a plain auto-property, so bindings see new
 * values only through the explicit OnPropertyChanged calls at the end of each update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using System.Reflection.Metadata;
using Color = Microsoft.Maui.Graphics.Color;
using Syncfusion.Maui.DataForm;
using RGPopup.Maui.Pages;
using Syncfusion.Maui.TabView;
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.ListView;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Dispatching;
using TalmeRix.AXIUI.AXIUIComponents;
using CommunityToolkit.Maui.Behaviors;

namespace TalmeRix.Views;

public partial class CPREvalReportViewPanel : ContentView
{
    /// <summary>
    /// Holds the parser from the most recent parser-based Update call.
    /// </summary>
    private CPREvalDataItemParser? _parser;

    /// <summary>
    /// `true`는 AR 데이터가 없어 CC 항목만 표시하는 모드입니다.
    /// `false`는 AR 항목을 포함한 전체 목록을 표시하는 모드입니다.
    /// </summary>
    public bool IsCCOnlyMode { get; set; } = true;

    /// <summary>
    /// Creates both collections once; the rest of the class only clears and refills them, so
    /// bindings attached to these instances stay valid.
    /// </summary>
    public CPREvalReportViewPanel()
    {
        InitializeComponent();
        CPREvalCycleReportViewItemList = new ObservableCollection<CPREvalCycleReportViewItem>();
        CCOnlyCPREvalCycleReportViewItemList = new ObservableCollection<CPREvalCycleReportViewItem>();
        // Bindings resolve against this panel's own lists, totals and mode flag. This is set after
        // the collections exist so the first binding pass sees non-null lists.
        this.BindingContext = this;
    }

    /// <summary>
    /// Empties both row lists without raising total or mode notifications, so the totals already on
    /// screen stay as they are.
    /// </summary>
    public void Init()
    {
        if (CPREvalCycleReportViewItemList != null) CPREvalCycleReportViewItemList.Clear();
        if (CCOnlyCPREvalCycleReportViewItemList != null) CCOnlyCPREvalCycleReportViewItemList.Clear();
    }
    /// <summary>
    /// The totals are plain strings with no change notification of their own; Update raises it for
    /// each one after assigning it.
    /// </summary>
    public string TotalCPRLevel { get; set; }
    public string TotalCCLevel { get; set; }
    public string TotalARLevel { get; set; }
    public string TotalHOTLevel { get; set; }

    /// <summary>
    /// Rebuilds the rows from the parser. The rows go into the full list when MAXARRunCount is
    /// above zero and into the CC-only list otherwise. The totals and the mode flag are then
    /// announced.
    /// </summary>
    public void Update(CPREvalDataItemParser parser, bool hasardata = true)
    {
        try
        {
            _parser = parser;
            // Reveals the panel on every update in case it was hidden before.
            if (this.IsVisible == false)
            {
                this.IsVisible = true;
            }


            // Both lists are cleared before the branch, so rows from a previous update in the
            // other mode do not linger in the list that is not refilled.
            CPREvalCycleReportViewItemList.Clear();
            CCOnlyCPREvalCycleReportViewItemList.Clear();
            // Any positive AR run count selects full mode; zero or a negative count falls through
            // to CC-only mode.
            if (parser.MAXARRunCount > 0)
            {
                IsCCOnlyMode = false;
                foreach (var result in parser.CycleResultList)
                {
                    var item = new CPREvalCycleReportViewItem();
                    item.CycleCount = result.Cycle.ToString();
                    // Each ratio is scaled to a percentage and rounded with Math.Round's default
                    // to-even rule: 0.856 becomes 85.6, then 86, then "86", while 0.125 becomes
                    // 12.5, then 12.
                    item.LocationLevel = Math.Round(result.LocationLevel * 100).ToString();
                    item.IntervalLevel = Math.Round(result.IntervalLevel * 100).ToString();
                    item.DepthLevel = Math.Round(result.DepthLevel * 100).ToString();
                    item.RelaxLevel = Math.Round(result.RelaxLevel * 100).ToString();
                    item.RespirationTimeLevel = Math.Round(result.RespirationTimeLevel * 100).ToString();
                    item.RespirationIhHTimeLevel = Math.Round(result.RespirationIhHTimeLevel * 100).ToString();
                    item.RespirationExHTimeLevel = Math.Round(result.RespirationExHTimeLevel * 100).ToString();
                    item.BreatheCapacityLevel = Math.Round(result.BreatheCapacityLevel * 100).ToString();
                    item.PS1Level = Math.Round(result.PS1Level * 100).ToString();
                    item.PS2Level = Math.Round(result.PS2Level * 100).ToString();
                    item.HOTLevel = Math.Round(result.HOTLevel * 100).ToString();
                    CPREvalCycleReportViewItemList.Add(item);
                }
            }
            else
            {
                // CC-only mode builds the same row fields as full mode; only the target collection
                // differs.
                IsCCOnlyMode = true;
                foreach (var result in parser.CycleResultList)
                {
                    var item = new CPREvalCycleReportViewItem();
                    item.CycleCount = result.Cycle.ToString();
                    item.LocationLevel = Math.Round(result.LocationLevel * 100).ToString();
                    item.IntervalLevel = Math.Round(result.IntervalLevel * 100).ToString() ;
                    item.DepthLevel = Math.Round(result.DepthLevel * 100).ToString();
                    item.RelaxLevel = Math.Round(result.RelaxLevel * 100).ToString();
                    item.RespirationTimeLevel = Math.Round(result.RespirationTimeLevel * 100).ToString();
                    item.RespirationIhHTimeLevel = Math.Round(result.RespirationIhHTimeLevel * 100).ToString();
                    item.RespirationExHTimeLevel = Math.Round(result.RespirationExHTimeLevel * 100).ToString();
                    item.BreatheCapacityLevel = Math.Round(result.BreatheCapacityLevel * 100).ToString();
                    item.PS1Level = Math.Round(result.PS1Level * 100).ToString();
                    item.PS2Level = Math.Round(result.PS2Level * 100).ToString();
                    item.HOTLevel = Math.Round(result.HOTLevel * 100).ToString();
                    CCOnlyCPREvalCycleReportViewItemList.Add(item);
                }
            }
            // Totals are rounded as given with no ×100 scaling, unlike the per-cycle values; for
            // example, 72.5 rounds to even and gives "72".
            TotalCPRLevel = Math.Round((parser.TotalCPRLevel)).ToString();
            TotalCCLevel = Math.Round((parser.TotalCCLevel)).ToString();
            TotalARLevel = Math.Round((parser.TotalARLevel)).ToString();
            TotalHOTLevel = Math.Round((parser.TotalHOTLevel)).ToString();
            // All values are assigned before any notification is raised, so the bound view reads a
            // consistent set of totals.
            this.OnPropertyChanged(nameof(TotalCPRLevel));
            this.OnPropertyChanged(nameof(TotalCCLevel));
            this.OnPropertyChanged(nameof(TotalARLevel));
            this.OnPropertyChanged(nameof(TotalHOTLevel));
            // The mode flag has no notifying setter, so this call is what tells the view which
            // list to show.
            this.OnPropertyChanged(nameof(IsCCOnlyMode));
        }
        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// 외부에서 계산된 Total 값과 사이클 결과 목록으로 화면을 갱신합니다.
    /// </summary>
    /// <param name="tcpr"></param>
    /// <param name="cc"></param>
    /// <param name="ar"></param>
    /// <param name="hot"></param>
    /// <param name="list"></param>
    public void Update(string tcpr, string cc, string ar, string hot, List<CycleResult> list)
    {
        try
        {
            // Both lists are cleared; this overload always fills the full list and shows it.
            CPREvalCycleReportViewItemList.Clear();
            CCOnlyCPREvalCycleReportViewItemList.Clear();
            // This overload ignores AR data availability and always selects full mode.
            IsCCOnlyMode = false;
            // The totals are stored verbatim, with no rounding, so callers must pass display-ready
            // strings.
            TotalCPRLevel = tcpr;
            TotalCCLevel = cc;
            TotalARLevel = ar;
            TotalHOTLevel = hot;
            // CycleResultList convert to CPREvalCycleReportViewItemList
            foreach (var result in list)
            {
                var item = new CPREvalCycleReportViewItem();
                item.CycleCount = result.Cycle.ToString();
                // This uses the same ×100 rounding as the parser overload, so rows look the same
                // whichever Update builds them.
                item.LocationLevel = Math.Round(result.LocationLevel * 100).ToString();
                item.IntervalLevel = Math.Round(result.IntervalLevel * 100).ToString();
                item.DepthLevel = Math.Round(result.DepthLevel * 100).ToString();
                item.RelaxLevel = Math.Round(result.RelaxLevel * 100).ToString();
                item.RespirationTimeLevel = Math.Round(result.RespirationTimeLevel * 100).ToString();
                item.RespirationIhHTimeLevel = Math.Round(result.RespirationIhHTimeLevel * 100).ToString();
                item.RespirationExHTimeLevel = Math.Round(result.RespirationExHTimeLevel * 100).ToString();
                item.BreatheCapacityLevel = Math.Round(result.BreatheCapacityLevel * 100).ToString();
                item.PS1Level = Math.Round(result.PS1Level * 100).ToString();
                item.PS2Level = Math.Round(result.PS2Level * 100).ToString();
                item.HOTLevel = Math.Round(result.HOTLevel * 100).ToString();
                CPREvalCycleReportViewItemList.Add(item);
            }
            // IsCCOnlyMode is set to the full-list mode above and announced here, so the view
            // switches to the refreshed full list.
            OnPropertyChanged(nameof(IsCCOnlyMode));
            OnPropertyChanged(nameof(TotalCPRLevel));
            OnPropertyChanged(nameof(TotalCCLevel));
            OnPropertyChanged(nameof(TotalARLevel));
            OnPropertyChanged(nameof(TotalHOTLevel));
        }
        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// This is the full-mode row source and is filled only when the mode flag is false.
    /// </summary>
    public ObservableCollection<CPREvalCycleReportViewItem> CPREvalCycleReportViewItemList { get; set; }
    /// <summary>
    /// This is the CC-only row source and is filled only by the parser overload when there are no
    /// AR runs.
    /// </summary>
    public ObservableCollection<CPREvalCycleReportViewItem> CCOnlyCPREvalCycleReportViewItemList { get; set; }
    /// <summary>
    /// The handler has an empty body, so selecting a row has no effect.
    /// </summary>
    private void ItemsListView_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
    {

    }
}
