using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using DeviceService;
using DravaRen.Data;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using Plugin.BLE;
using TalmeRix.Headless;

namespace TalmeRix.Tests;

// J2-J9: the device layer (manikin frames, relay stream, commands, Bluetooth, serial link, scoring,
// re-scoring, booth <-> console link).
public class DeviceTests
{
    /// <summary>
    /// A complete manikin frame, built as Frame below would build it; the tests expect it to parse
    /// to depth 83, breathing 2576 and timer 5 with a normal posture.
    /// </summary>
    static readonly byte[] RealTime = { 0xFE, 0x07, EvvaZoCommand.CPRRealTimeCPRData, 0x85, 0x3A, 0x10, 0x05, 0x77 };

    /// <summary>
    /// Builds a frame as start byte, length byte, body and checksum; the length counts the body
    /// plus 2, and the checksum is the XOR of every byte before it.
    /// </summary>
    static byte[] Frame(byte start, params byte[] body)
    {
        // Worked example: Frame(0xFA, 0x02) gives 4 bytes, FA 03 02 and checksum FA^03^02 = FB,
        // which is the scan command expected in J4.
        var frame = new byte[body.Length + 3];
        frame[0] = start;
        frame[1] = (byte)(body.Length + 2);
        body.CopyTo(frame, 2);
        // The last byte starts at 0 and is XORed with each byte before it, so it ends as their
        // XOR.
        for (int i = 0; i < frame.Length - 1; i++) frame[^1] ^= frame[i];
        return frame;
    }

    /// <summary>
    /// A relay frame announcing that device id has joined under the given ASCII name; the relay
    /// parser reports it as CPRDeviceConnected.
    /// </summary>
    static byte[] Join(byte id, string name) => Frame(0xFA, [0x02, id, .. Encoding.ASCII.GetBytes(name)]);

    /// <summary>
    /// Wraps a whole manikin frame in a relay frame addressed to a device id; Packed(1, RealTime)
    /// is 8 + 2 + 3 = 13 bytes.
    /// </summary>
    static byte[] Packed(byte id, byte[] frame) => Frame(0xFA, [0x01, id, .. frame]);

    /// <summary>
    /// Fails the test unless the result's data has exactly type T, and returns it cast.
    /// </summary>
    static T Data<T>(ParserResult result) => Assert.IsType<T>(result.Data);

    [Fact]
    public void J2_Parse_WholeSplitAndBadChecksum()
    {
        // The same parser is used for every step below, so a part of a frame left over from one
        // Parse call is completed by the next.
        var parser = new EvvaZoParser();

        // One complete frame yields its data result followed by a MoreNeed result.
        var whole = parser.Parse(RealTime);
        Assert.Equal(new[] { "CPRRealTimeData", "MoreNeed" }, whole.Select(r => r.Result));
        var data = Data<CPRRealTimeData>(whole[0]);
        Assert.Equal((true, 83, 2576, 5), (data.IsNormalPressurePosture, data.Depth, data.BreathingCapacity, data.TimerElasped));

        // The first three bytes alone give just one result, as the frame is not complete yet.
        Assert.Single(parser.Parse(RealTime[..3]));
        // The rest of the frame completes the bytes the parser kept from the previous call.
        Assert.Equal("CPRRealTimeData", parser.Parse(RealTime[3..])[0].Result);

        var bad = RealTime.ToArray();
        // Flipping one bit of the checksum makes the frame fail its check, so only MoreNeed comes
        // back.
        bad[^1] ^= 0x01;
        Assert.Equal("MoreNeed", Assert.Single(parser.Parse(bad)).Result);

        // A data byte equal to the start byte is data, not a new frame.
        Assert.Equal("CPRRealTimeData", parser.Parse(Frame(0xFE, EvvaZoCommand.CPRRealTimeCPRData, 0x85, 0xFE, 0x10, 0x05))[0].Result);
    }

    [Fact]
    public void J2_StatusExt_ErrorFlagsComeFromByte6()
    {
        // kind 1 (compression), flags 0x04 = depth overflow
        var frame = Frame(0xFE, EvvaZoCommand.CPRCompleteStatusExt, 0x01, 0x01, 0x05, 0x04, 0x03);
        // Index 0 holds the status result, ahead of anything else the parse returns.
        var data = Data<CPRCompleteStatusExtData>(new EvvaZoParser().Parse(frame)[0]);

        Assert.Equal((1, 1, 5, 3), (data.CRPEvalEventDataCycle, data.CRPEvalEventDataKind, data.CRPEvalEventDataIndex, data.CPREvResultLevel));
        Assert.True(data.HasCCDepthOverflowError);
        Assert.False(data.HasCCRelaxError);
    }

    [Fact]
    public void J3_RelayStream_JoinThenPackedFrameReachesTheManikin()
    {
        // The join frame and the packed frame arrive in one buffer, as the relay streams them.
        var results = new EvvaZoBTSerialParser().Parse([.. Join(1, "CPR-01"), .. Packed(1, RealTime)]);

        Assert.Equal(new[] { "CPRDeviceConnected", "PackedDataArrived", "MoreNeed" }, results.Select(r => r.Result));
        var joined = Data<CPRDevice>(results[0]);
        Assert.Equal(("1", "CPR-01"), (joined.DeviceID, joined.DeviceName));
        var packed = Data<CPRSerialBTDeviceData>(results[1]);
        Assert.Equal(RealTime, packed.Data);

        // The packed payload is handed to a device object, as the relay link does, which parses
        // the inner manikin frame and raises DeviceRead named after the joined device.
        var manikin = new MAUIBTSerialDevice { DeviceID = packed.DeviceID, DeviceName = joined.DeviceName };
        DeviceEventArgs read = null;
        manikin.DeviceRead += (s, e) => read = e;
        manikin.Parse(packed.Data);
        Assert.Equal(("CPRRealTimeData", "CPR-01"), (read.Command, read.DeviceName));
        Assert.Equal(83, Data<CPRRealTimeData>((ParserResult)read.Param).Depth);

        // A relayed byte equal to the relay's start byte is data, not a new relay frame.
        var reading = Frame(0xFE, EvvaZoCommand.CPRRealTimeCPRData, 0x85, 0xFA, 0x10, 0x05);
        // The frame is compared byte for byte after unpacking, so a 0xFA in the middle of it must
        // not start a new relay frame.
        Assert.Equal(reading, Data<CPRSerialBTDeviceData>(new EvvaZoBTSerialParser().Parse(Packed(1, reading))[0]).Data);
    }

    [Fact]
    public void J3_Manikin_FramesWithoutDataStillRaiseTheirEvent()
    {
        // Both frames below carry a single 0x00 byte; each must still raise DeviceRead with its
        // own command name.
        var manikin = new MAUIBTSerialDevice { DeviceID = "1", DeviceName = "CPR-01" };
        var commands = new List<string>();
        manikin.DeviceRead += (s, e) => commands.Add(e.Command);

        // The two frames arrive in one buffer, and each must be parsed in turn.
        manikin.Parse([.. Frame(0xFE, EvvaZoCommand.CPRSetAck, 0x00), .. Frame(0xFE, EvvaZoCommand.CPRComplete40, 0x00)]);

        Assert.Equal(new[] { "CPRDeviceStatus", "CPRRealTimeData" }, commands);
    }

    [Theory]
    [InlineData("SendControl", "Realtime", "FE-05-11-52-01-B9")]
    [InlineData("SendControl", "Training", "FE-05-11-D0-01-3B")]
    [InlineData("InqueryControl", "Status", "FE-05-12-01-00-E8")]
    [InlineData("ScanDevice", null, "FA-03-02-FB")]
    [InlineData("InqueryControl", null, null)]
    public void J4_BuildCommand(string command, string? option, string? expected)
    {
        // A command with no matching option gives null, which is turned into a null expected
        // string for the comparison.
        var frame = EvvaZoCommand.BuildCommand(command, option);
        Assert.Equal(expected, frame == null ? null : BitConverter.ToString(frame));
    }

    [Fact]
    public async Task J5_Bluetooth_ManikinFoundConnectedCommandedAndRead()
    {
        // The name and the two characteristics, one written and one notifying, are what the
        // manager is expected to look for on a manikin.
        var manikin = new SimulatedPeripheral("FBL601_H(TEST01)");
        var service = manikin.AddService(new Guid("0000fff0-0000-1000-8000-00805f9b34fb"));
        var write = service.AddCharacteristic(new Guid("0000fff1-0000-1000-8000-00805f9b34fb"), canWrite: true, canUpdate: false);
        var notify = service.AddCharacteristic(new Guid("0000fff2-0000-1000-8000-00805f9b34fb"), canWrite: false, canUpdate: true);
        var adapter = (BleAdapter)CrossBluetoothLE.Current.Adapter;
        adapter.AddPeripheral(manikin);
        // A short scan timeout keeps the test from waiting for a full scan.
        adapter.ScanTimeout = 300;
        // The manager is a singleton shared with other tests, so handlers are added here and
        // removed in finally.
        var manager = BluetoothDeviceServiceManager.Instance;
        var found = new List<string>();
        DeviceEventArgs connected = null, read = null;
        EventHandler<DeviceEventArgs> onFound = (s, e) => found.Add(e.DeviceName), onConnected = (s, e) => connected = e, onRead = (s, e) => read = e;
        manager.DeviceFound += onFound;
        manager.DeviceConnected += onConnected;
        manager.DeviceRead += onRead;
        try
        {
            // Bluetooth must be switched on before the scan; ConnectDeviceName limits connecting
            // to this name.
            await manager.TrySetStateAsync(true);
            manager.ConnectDeviceName = new List<string> { manikin.Name };
            await manager.StartScanningAndConnect();

            Assert.Contains(manikin.Name, found);
            Assert.Same(manikin, connected.Param);
            Assert.True(manager.IsConnected);

            // Each request is written to the write characteristic; SendDummy writes the single
            // byte FF.
            await manager.RequestCommand("ControlCommand", "Realtime", manikin.Id.ToString());
            await manager.RequestCommand("SendDummy");
            Assert.Equal(new[] { "FE-05-11-52-01-B9", "FF" }, write.Written.Select(b => BitConverter.ToString(b)));

            // The notification is handled synchronously, so read is set by the next line.
            notify.Notify(RealTime);
            Assert.Equal("CPRRealTimeData", read.Command);
            var data = Data<CPRRealTimeData>((ParserResult)read.Param);
            // The parsed data carries the peripheral's id as its device id.
            Assert.Equal((83, manikin.Id.ToString()), (data.Depth, data.DeviceID));
        }
        finally
        {
            manager.DeviceFound -= onFound;
            manager.DeviceConnected -= onConnected;
            manager.DeviceRead -= onRead;
            // Disconnecting and removing the peripheral leave the shared adapter clean for the
            // next test.
            await manager.DisconnectAll();
            adapter.RemovePeripheral(manikin);
        }
        // Checked after finally, to confirm DisconnectAll left the manager disconnected.
        Assert.False(manager.IsConnected);
    }

    [Fact]
    public async Task J5_ConnectKnown_DeviceNotInRangeFails()
    {
        await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
        // A random id matches no known peripheral, so connecting answers null.
        Assert.Null(await BluetoothDeviceServiceManager.Instance.ConnectKnown(Guid.NewGuid()));
        // A scan that finds none of the names answers null: the pages then show their reconnect view.
        ((BleAdapter)CrossBluetoothLE.Current.Adapter).ScanTimeout = 300;
        // The short timeout makes this failing scan finish quickly.
        Assert.Null(await BluetoothDeviceServiceManager.Instance.ConnectWithScan(new List<string> { "FBL601_H(NONE)" }));
    }

    // A pseudo-terminal has no modem lines: setting DTR on it fails (ENOTTY), where the relay's
    // USB serial line takes it. The test lets that one call do nothing; the rest is the real port.
    static Exception NoDtrOnPty(Exception __exception) => __exception is IOException ? null : __exception;

    [Fact]
    public async Task J6_Serial_RelayOverPseudoTerminal()
    {
        // The host is started because the serial link is expected to need its UI dispatcher.
        HeadlessHost.Start();
        // A Harmony finalizer runs after the DtrEnable setter; returning null swallows the thrown
        // exception and returning it rethrows it. The patch stays in place for the rest of the
        // process.
        new Harmony("TalmeRix.Tests.pty").Patch(AccessTools.PropertySetter(typeof(SerialPort).Assembly.GetType("System.IO.Ports.SerialStream"), "DtrEnable"),
            finalizer: new HarmonyMethod(typeof(DeviceTests), nameof(NoDtrOnPty)));
        // socat links two pseudo-terminals to these paths: the app opens one end and the test
        // plays the relay on the other, so the two names differ only in their last letter.
        string app = $"/tmp/talmerix-relay-{Environment.ProcessId}-a", relay = app[..^1] + "b";
        using var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={app} pty,raw,echo=0,link={relay}") { RedirectStandardError = true })!;
        var serial = new MAUISerial();
        try
        {
            // Polls for up to 5 s until socat has created both links.
            for (int i = 0; i < 50 && !(File.Exists(app) && File.Exists(relay)); i++) await Task.Delay(100);
            using var far = new SerialPort(relay, 115200) { ReadTimeout = 5000 };
            far.Open();
            var reads = new List<DeviceEventArgs>();
            // DeviceRead may be raised off the test's thread, so the list is locked on both sides.
            serial.DeviceRead += (s, e) => { lock (reads) reads.Add(e); };

            Assert.True(await serial.ConnectAsync(app));
            // Connecting first sends the 4-byte scan command to the relay.
            Assert.Equal("FA-03-02-FB", BitConverter.ToString(ReadBytes(far, 4)));

            byte[] stream = [.. Join(1, "CPR-01"), .. Packed(1, RealTime)];
            far.Write(stream, 0, stream.Length);
            await serial.RequestCommand("1", "ControlCommand", "Realtime");
            // A command for device "1" goes out packed in a relay frame: a 6-byte command plus the
            // 5 bytes added by Packed gives 11.
            Assert.Equal(BitConverter.ToString(Packed(1, EvvaZoCommand.BuildCommand("SendControl", "Realtime"))), BitConverter.ToString(ReadBytes(far, 11)));

            // Polls for up to 5 s until both relay results have been read from the stream written
            // above.
            for (int i = 0; i < 50 && reads.Count < 2; i++) await Task.Delay(100);
            Assert.Equal(new[] { "CPRDeviceConnected", "PackedDataArrived" }, reads.Select(e => e.Command));
            Assert.Equal(RealTime, Data<CPRSerialBTDeviceData>((ParserResult)reads[1].Param).Data);
        }
        finally
        {
            // The port is disposed before socat is killed, so the app's end is closed while the
            // link still exists.
            serial.Dispose();
            socat.Kill();
        }
    }

    /// <summary>
    /// SerialPort.Read may return fewer bytes than asked for, so the loop reads until count bytes
    /// have arrived, waiting at most the port's timeout per read.
    /// </summary>
    static byte[] ReadBytes(SerialPort port, int count)
    {
        var bytes = new byte[count];
        for (int n = 0; n < count;) n += port.Read(bytes, n, count - n);
        return bytes;
    }

    /// <summary>
    /// Two cycles of 30 strokes of 5.5 cm every 0.55 s, each followed by a pause and two breaths,
    /// sampled at 20 Hz as the manikin streams them.
    /// </summary>
    static IEnumerable<CPRRealTimeData> Session()
    {
        // t advances 5 per sample and wraps at 256, like the manikin's one-byte timer; an
        // 11-sample stroke spans 55 units.
        int t = 0;
        // Depths are in tenths of a millimetre here, so 550 is the 5.5 cm stroke the summary
        // describes.
        CPRRealTimeData Sample(int depth, int breath) => new() { Depth = depth, BreathingCapacity = breath, TimerElasped = (t += 5) % 256, IsNormalPressurePosture = true };
        // Each cycle is 330 stroke samples, 10 still, 2 breaths of 16 samples and 10 still, 382 in
        // all; with the final sample the session has 765.
        for (int cycle = 0; cycle < 2; cycle++)
        {
            for (int stroke = 0; stroke < 30; stroke++)
                foreach (var depth in new[] { 110, 220, 330, 440, 550, 450, 350, 250, 150, 50, 0 }) yield return Sample(depth, 0);
            for (int i = 0; i < 10; i++) yield return Sample(0, 0);
            for (int breath = 0; breath < 2; breath++)
                foreach (var ml in new[] { 100, 200, 300, 400, 500, 600, 600, 600, 400, 200, 100, 0, 0, 0, 0, 0 }) yield return Sample(0, ml);
            for (int i = 0; i < 10; i++) yield return Sample(0, 0);
        }
        yield return Sample(0, 0);
    }

    static CPRDataParaser Scored(List<CPRState> states)
    {
        // The limits match the session: 2 cycles, 30 compressions and 2 breaths each.
        var paraser = new CPRDataParaser { MaxCycleCount = 2, MAXCCRunCount = 30, MAXARRunCount = 2 };
        // Every state the scorer returns is kept, so the tests can count the events it reported.
        foreach (var sample in Session()) states.Add(paraser.Add(sample));
        return paraser;
    }

    [Fact]
    public void J7_LiveScoring_TwoCycleSessionCompletes()
    {
        var states = new List<CPRState>();
        var p = Scored(states);

        // 60 relaxations are one per stroke over 2 × 30 strokes, 4 exhalations are 2 breaths in
        // each of 2 cycles, and there is one ready event per cycle.
        Assert.Equal(1, states.Count(s => s == CPRState.Complete));
        Assert.Equal((60, 4, 2), (states.Count(s => s == CPRState.CCEventRelaxation), states.Count(s => s == CPRState.AREventExH), states.Count(s => s == CPRState.CCEventReady)));
        Assert.Equal(2, p.CycleResultList.Count);
        Assert.Equal(100, p.TotalCCLevel);
        // Hands-off runs from the breaths to the first stroke of the next cycle: 2.44 s.
        Assert.Equal(244, p.TotalHOTTime);
        Assert.Equal((55.6, 46.7, 20.0, 92.9), (Math.Round(p.TotalCPRLevel, 1), Math.Round(p.TotalARLevel, 1), Math.Round(p.TotalHOTLevel, 1), Math.Round(p.TotalCCFLevel, 1)));
    }

    [Fact]
    public void J7_Rules_RelaxationTableAndBreathLookup()
    {
        // The table's band edges: 0 → 1, 2.5 → 0.9, 3.5 → 0.5, 5 → 0.3 and 8 → 0.
        Assert.Equal(new[] { 1, 0.9, 0.5, 0.3, 0 }, new[] { 0, 2.5, 3.5, 5, 8 }.Select(mm => CPRDataParaser.GetCompressionRelaxationLevel(mm)));
        // A 4.95 cm stroke and a 5.5 mm recoil sit between the bands: both score, neither falls to 0.
        Assert.Equal((0.975, 0.975), (Math.Round(CPRDataParaser.GetCompressionDepthLevel(4.95), 3), Math.Round(CPRDataParaser.GetCompressionRelaxationLevel(1, 5.5), 3)));

        var p = Scored(new List<CPRState>());
        // The first cycle's ventilation holds both of its breaths, and the first breath is found
        // by its cycle and run number 1.
        Assert.Equal(2, p.GetAREventDataOnCycle(1).List.Count);
        Assert.Same(p.GetAREventDataOnCycle(1).List[0], p.GetLastARDataOnCycleAndRunCount(1, 1));
    }

    /// <summary>
    /// The session as the booth stores it (TalmeRixKioskPublicModePage.UpdateOnCloud): header
    /// properties and one item per compression and per ventilation with its breaths.
    /// </summary>
    static DataItem Stored(CPRDataParaser p)
    {
        // Values are stored as strings in the current culture, and the replay is expected to parse
        // them back the same way.
        DataItem Item(string name, params (string Key, object Value)[] properties)
        {
            var item = new DataItem { Name = name, Guid = Guid.NewGuid().ToString(), Properties = new Properties(), Items = new List<DataItem>() };
            foreach (var (key, value) in properties) item.Properties.Set(key, Convert.ToString(value, CultureInfo.CurrentCulture));
            return item;
        }
        // The start and last timestamps are 40 s apart, which the replay shows as duration
        // "00:40".
        var start = DateTime.UtcNow.AddMinutes(-1);
        var data = Item("CPRDataP400", ("EvalUserName", "Public"), ("Timeestamp", start.ToString("O")), ("LastTimeestamp", start.AddSeconds(40).ToString("O")),
            ("MaxCycleCount", p.MaxCycleCount), ("MAXARRunCount", p.MAXARRunCount), ("MAXCCRunCount", p.MAXCCRunCount), ("TotalCPRLevel", p.TotalCPRLevel),
            ("TotalCCLevel", p.TotalCCLevel), ("TotalARLevel", p.TotalARLevel), ("TotalHOTLevel", p.TotalHOTLevel), ("TotalCCFLevel", p.TotalCCFLevel));
        // Only compression and ventilation events are stored; any other kind of event in the list
        // is skipped.
        foreach (var s in p.CurrentCPREvalListData)
        {
            if (s.Data is CRPEvalCCEventData cc)
                data.Items.Add(Item(s.DataKind, ("TimeStamp", cc.Date.ToString("O")), ("CycleCount", s.CycleCount), ("CCRunCount", s.CCRunCount), ("CompressDept", cc.CompressDept),
                    ("RelaxationHeight", cc.RelaxationHeight), ("IsCompressPostureStatus", cc.IsCompressPostureStatus), ("CompressInterval", cc.CompressInterval), ("EventTimestamp", cc.EventTimestamp)));
            else if (s.Data is CRPEvalAREventData ar)
            {
                // Each ventilation item holds its breaths as child items, the way J8 reads them
                // back and later clears them.
                var item = Item(s.DataKind, ("TimeStamp", ar.Date.ToString("O")), ("CycleCount", s.CycleCount), ("ARRunCount", s.ARRunCount), ("HOT", ar.HOT),
                    ("PostureChangeTime1", ar.PostureChangeTime1), ("PostureChangeTime2", ar.PostureChangeTime2), ("EventTimestamp", ar.EventTimestamp));
                item.Items.AddRange(ar.List.Select(b => Item(nameof(CRPEvalARItemEventData), ("BreathingCapacity", b.BreathingCapacity), ("BreathingInHTime", b.BreathingInHTime),
                    ("BreathingExHTime", b.BreathingExHTime), ("BreathingTime", b.BreathingTime), ("EventTimestamp", b.EventTimestamp))));
                data.Items.Add(item);
            }
        }
        return data;
    }

    [Fact]
    public void J8_Rescore_StoredSessionGivesTheSameTotals()
    {
        var live = Scored(new List<CPRState>());
        // Serializing to JSON and loading it back puts the data through the same path as a stored
        // session.
        var stored = JSONDataController.LoadDataFromJSON(JSONDataController.GetJSONStringFromData(Stored(live)));

        var replay = new CPREvalDataItemParser();
        replay.Parse(stored);

        // The replay reports this name rather than the stored EvalUserName "Public", and reads the
        // duration from the two timestamps.
        Assert.Equal(("평가생", "00:40"), (replay.UserName, replay.DurationString));
        Assert.Equal(2, replay.CycleResultList.Count);
        Assert.Equal(new[] { live.TotalCPRLevel, live.TotalCCLevel, live.TotalARLevel, live.TotalHOTLevel, live.TotalCCFLevel }.Select(v => Math.Round(v, 6)),
            new[] { replay.TotalCPRLevel, replay.TotalCCLevel, replay.TotalARLevel, replay.TotalHOTLevel, replay.TotalCCFLevel }.Select(v => Math.Round(v, 6)));
        // The replay keeps the compression sub-levels on a 0..1 scale.
        Assert.Equal(live.TotalCCCLevel / 100, replay.TotalCCCLevel, 6);

        // Stored without the last ventilation's breaths and the first cycle's last compression, the
        // session is still scored in full: every cycle gets its breathing levels, and the lost stroke
        // shortens the compression time by one interval instead of turning it negative.
        var ventilation = stored.Items.Last(i => i.Name == nameof(CRPEvalAREventData));
        // Removes the breaths of the last ventilation only; the item itself stays.
        ventilation.Items.Clear();
        // Properties hold strings, so the cycle and run numbers are compared as "1" and "30".
        stored.Items.Remove(stored.Items.Single(i => i.Name == nameof(CRPEvalCCEventData) && i.Properties.Get("CycleCount") as string == "1" && i.Properties.Get("CCRunCount") as string == "30"));
        var partial = new CPREvalDataItemParser();
        partial.Parse(stored);
        Assert.True(partial.CycleResultList.All(c => c.HasAREval));
        // One stroke interval is 55 units in this session, so dropping one stroke should shorten
        // the total by between 50 and 60.
        Assert.InRange(partial.TotalComressionTime, live.TotalComressionTime - 60, live.TotalComressionTime - 50);
    }

    [Fact]
    public async Task J9_ConsoleToBooth_CommandArrivesAndReplyComesBack()
    {
        HeadlessHost.Start();
        // This is the headless booth server that the host registered, advertised as a simulated
        // peripheral once Start runs.
        var booth = DependencyService.Get<IBLEServerService>();
        // Continuations run asynchronously, so the test's awaits do not resume inside a Bluetooth
        // event handler.
        var received = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var replied = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        booth.Received += (s, e) =>
        {
            received.TrySetResult(Encoding.Default.GetString(e.Data));
            // The booth answers each command at once, so the console's DeviceRead should receive
            // StandByModeAck.
            booth.Send(Encoding.Default.GetBytes(JSONDataController.GetJSONStringFromData(new ParserResult { Result = "StandByModeAck" })));
        };
        booth.Start();
        var console = ServiceBLEManager.Instance;
        EventHandler<ServiceBLEEventArgs> onRead = (s, e) => replied.TrySetResult(Encoding.Default.GetString(e.Data));
        console.DeviceRead += onRead;
        try
        {
            await BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
            // The flag is raised only around the console's connect and lowered right after, so
            // later users of the shared manager see it off.
            BluetoothDeviceServiceManager.Instance.DiscoveryDisable = true;
            await console.StartScanningAndConnect();
            BluetoothDeviceServiceManager.Instance.DiscoveryDisable = false;
            Assert.True(console.IsConnected);

            var command = new ParserResult { Result = "CPRDeviceCommand", Data = new CPRDeviceCommand { Command = "StandByMode" } };
            await console.SendData(JSONDataController.GetJSONStringFromData(command));

            // Each side gets 5 s; the received JSON is checked for both the result name and the
            // command inside its data.
            var json = JObject.Parse(await received.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.Equal(("CPRDeviceCommand", "StandByMode"), ((string)json["Result"], json["Data"].ToObject<CPRDeviceCommand>().Command));
            Assert.Equal("StandByModeAck", (string)JObject.Parse(await replied.Task.WaitAsync(TimeSpan.FromSeconds(5)))["Result"]);
        }
        finally
        {
            // The console manager is a singleton, so its handler is removed here; the booth
            // server's handler is left on it.
            console.DeviceRead -= onRead;
        }
    }
}
