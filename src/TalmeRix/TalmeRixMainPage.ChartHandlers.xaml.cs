/*
 * Builds the time chart panel and routes device events for the main page. The time chart shows the
 * entries of _cprseqlist whose CycleCount equals a counter, and its plus and minus buttons move
 * that counter. Chest compression and completion events go to the loaded CPR evaluation view whose
 * Guid equals the event's DeviceID. A connection event updates the address label.
 */
using PELTAVIA;
using PELTAVIA.Data;
using PELTAVIA.XML.Linq;
using AXIBSEditor;
using TalmeRix.AXIUI.AXIUIComponents;
using CommunityToolkit.Maui.Core.Platform;
using DravaRen;
using DravaRen.AuthorizationModel;
using DravaRen.Components;
using DravaRen.Data;
using DravaRen.Service;
using Newtonsoft.Json.Linq;
using VelleRio.CloudService.Azure.TableDataEntity;
using System.Text.Json;

namespace TalmeRix;

public partial class TalmeRixMainPage : ContentPage
{
    /// <summary>
    /// Being async void, callers cannot await this or see when the mask has appeared.
    /// </summary>
    async void ShowLoadingMask()
    {
        await callLoadingMask.ShowAsync();
    }

    private void selectPiechartFunc(ToolBarTab tabButton)
    {
        selPiechartTabButton(tabButton);
    }

    private void selTimeChart(object sender, EventArgs e)

    {
        selPiechartTabButton(timechartButton);

        TimeChartPanel view = new TimeChartPanel();

        // Both button lambdas capture this one counter, so they share it for this panel; it starts
        // at cycle 0.
        int index = 0;

        // Example: plus, plus, minus gives index 1, 2, 1, and each press re-filters the whole list
        // for that cycle.
        view.Content.PlusButtonSelected += (sender, e) =>
        {
            index += 1;

            List<CPRSequenceData> list = new List<CPRSequenceData>();

            foreach (var data in _cprseqlist)
            {
                if (data.CycleCount == index)
                    list.Add(data);
            }
            view.Content.Update(list);
        };
        view.Content.MinusButtonSelected += (sender, e) =>
        {
            index -= 1;

            List<CPRSequenceData> list = new List<CPRSequenceData>();

            foreach (var data in _cprseqlist)
            {
                if (data.CycleCount == index)
                    list.Add(data);
            }
            view.Content.Update(list);
        };

        List<CPRSequenceData> slist = new List<CPRSequenceData>();

        foreach (var data in _cprseqlist)
        {
            if (data.CycleCount == index)
                slist.Add(data);
        }
        view.Content.Update(slist);
        // The panel is attached only after it has been filled with the cycle 0 entries.
        form_Bottom.Content = view;
    }

    private void chestCompressionEvReceived(DeviceService.ChestCompressionEvData data)

    {
        // Only the first view with a matching Guid is used; events from devices with no view are
        // ignored.
        var renderView0 = Edgac8.Loaded_CPREval_List.Where(s => s.Guid == data.DeviceID).FirstOrDefault();

        if (renderView0 != null)
        {
          renderView0.NetworkingSignal(data.Value1, data.Value2);
        }
    }

    private void CPRCompleteEv(DeviceService.CRPEvalCompleteData data)

    {
        var renderView0 = Edgac8.Loaded_CPREval_List.Where(s => s.Guid == data.DeviceID).FirstOrDefault();

        if (renderView0 != null)
        {
            renderView0.CompleteNetworking(data.Data);
        }
    }

    private void CPR_DeviceConnected(DeviceService.DevConnected dev)

    {
        label_address.Text = $"{dev.Address} Connected";
    }
}
