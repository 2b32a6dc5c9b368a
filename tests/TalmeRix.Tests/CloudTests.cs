/*
 * Runs the app's cloud layer against the local storage emulator and the host's messaging and mail
 * services. Each test makes fresh random keys with NewId, so rows and blobs left by earlier runs
 * cannot match. The test saves entities or uploads blobs through the app's singleton service
 * managers, then reads them back through the lookups the app uses. It also checks that an unknown
 * key answers null or false rather than throwing. Tests that need pages, pub/sub, SMS or mail
 * start HeadlessHost first, and Printed captures the lines the host writes when it delivers
 * something.
 */
using System.Text;
using Azure.Data.Tables;
using Azure.Messaging.WebPubSub;
using Azure.Messaging.WebPubSub.Clients;
using Azure.Storage.Blobs;
using CommunityToolkit.Mvvm.Messaging;
using DravaRen.Helpers;
using TalmeRix.CloudServices;
using TalmeRix.Headless;
using TalmeRix.Helpers;
using TalmeRix.TableDataEntity.Specific;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace TalmeRix.Tests;

// J11-J17 cloud layer, against the storage emulator (azurite on 127.0.0.1, the default storage setting).
public class CloudTests
{
    /// <summary>
    /// Gives 32 uppercase hex characters with no dashes; a slice such as [..8] takes the first
    /// eight as a shorter random code.
    /// </summary>
    static string NewId() => Guid.NewGuid().ToString("N").ToUpper();

    /// <summary>
    /// Every test here goes through this one shared instance.
    /// </summary>
    static PELTAVIACuratorServiceManagerV2 Curators => PELTAVIACuratorServiceManagerV2.Instance;

    [Fact]
    public async Task J11_Booth_RegistersAndIsFoundAgain_UnknownLicenceAnswersNone()
    {
        // All three values are random, so each lookup below can only find the booth saved here.
        string machineid = NewId(), microcode = NewId()[..8], deviceuid = NewId();
        var booth = new PELTAVIACuratorDataEntity(machineid, "AndroidSMARTKiosk") { CuratorPlatform = "Android", CuratorDeviceUID = deviceuid, MicroCode = microcode };

        Assert.True(await Curators.SavePELTAVIACuratorDataEntityAsync(booth));

        // The same row must come back by each of the three keys: its curator guid (the RowKey),
        // its micro code, and its platform together with its device UID.
        Assert.Equal(microcode, (await Curators.GetPELTAVIACuratorDataEntityBuCuratorGuidAsync(machineid)).MicroCode);
        Assert.Equal(machineid, (await Curators.GetPELTAVIACuratorDataEntityByMicroCodeAsync(microcode)).RowKey);
        Assert.Equal(machineid, (await Curators.GetPELTAVIACuratorDataEntityByCuratorUIDAsync("Android", deviceuid)).RowKey);
        // A random micro code and a random licence key match no row and must give null, not an
        // exception.
        Assert.Null(await Curators.GetPELTAVIACuratorDataEntityByMicroCodeAsync(NewId()));
        Assert.Null(await ElleRelCloudServiceManagerV2.Instance.GetMicroPlatformLicenseKeyDataEntity(NewId()));
    }

    [Fact]
    public async Task J12_Reservation_FoundByCode_ThenItsStatusChanged()
    {
        string curator = NewId(), code = NewId()[..6];
        var reservation = new PELTAVIACuratorReservationDataEntity(NewId(), curator) { Name = "홍길동", ID = $"{code}@company.example", ReservationCode = code, ReservationStatus = "Reserved" };
        Assert.True(await Curators.SavePELTAVIACuratorReservationDataEntityAsync(reservation));

        var found = await Curators.GetPELTAVIACuratorReservationDataEntityByReservationCodeAsync(code, curator);
        // The entity that was found is changed and saved again under the same keys, so the save
        // replaces the row rather than adding one.
        found.ReservationStatus = "Completed";
        Assert.True(await Curators.SavePELTAVIACuratorReservationDataEntityAsync(found));

        var changed = await Curators.GetPELTAVIACuratorReservationDataEntityByRowkeyAsync(reservation.RowKey);
        // Name is checked as well as status, to show that the second save kept the fields it did
        // not touch.
        Assert.Equal(("Completed", "홍길동"), (changed.ReservationStatus, changed.Name));
    }

    // A code or id is looked up under the given curator only; without one, under every curator.
    [Fact]
    public async Task J12_Reservation_LookupIsScopedToTheCurator()
    {
        string curator = NewId(), code = NewId()[..6], id = $"{code}@company.example";
        var reservation = new PELTAVIACuratorReservationDataEntity(NewId(), curator) { ID = id, ReservationCode = code };
        Assert.True(await Curators.SavePELTAVIACuratorReservationDataEntityAsync(reservation));

        // With no curator given, the code is searched under every curator and found; with a random
        // curator it is not found.
        Assert.NotNull(await Curators.GetPELTAVIACuratorReservationDataEntityByReservationCodeAsync(code));
        Assert.Null(await Curators.GetPELTAVIACuratorReservationDataEntityByReservationCodeAsync(code, NewId()));
        Assert.Equal(reservation.RowKey, (await Curators.GetPELTAVIACuratorReservationDataEntityByReservationIDAsync(id, curator)).RowKey);
        Assert.Null(await Curators.GetPELTAVIACuratorReservationDataEntityByReservationIDAsync(id, NewId()));
    }

    [Fact]
    public async Task J13_Result_UploadedRecordedAndDownloadedBack()
    {
        var cloud = AICPRCloudServiceManagerV2.Instance;
        // The blob name and the JSON both carry dataGuid, which links the table record to the
        // uploaded file.
        string dataGuid = NewId(), blob = $"{dataGuid}.CPR.JSON", json = "{\"Name\":\"CPRDataP400\",\"Guid\":\"" + dataGuid + "\"}";
        string local = Path.Combine(Path.GetTempPath(), blob);
        File.WriteAllText(local, json);
        // Holds the last byte count reported during the upload.
        long sent = 0;

        Assert.True(await cloud.UploadFileToContainerAsync(local, blob, "axicprdatacontainer", new SyncProgress(b => sent = b)));
        var record = new AICPRDataItemEntity(NewId(), dataGuid) { BlobGuid = blob, DataKind = "CPREvalP400CompleteData", PayStatus = "Assigned" };
        Assert.True(await cloud.SaveAICPRDataItemEntityAsync(record));

        Assert.True(await cloud.IsBolbExistsAsync(blob, "axicprdatacontainer"));
        Assert.False(await cloud.IsBolbExistsAsync(NewId(), "axicprdatacontainer"));
        var info = await cloud.GetAICPRDataItemEntityByDataGuidAsync(dataGuid);
        Assert.Equal(record.RowKey, (await cloud.GetAICPRDataItemEntity(record.RowKey)).RowKey);
        Assert.Equal(json, await cloud.DownloadToStringFromContainerAsync(info.BlobGuid, "axicprdatacontainer"));
        // The reported total is the UTF-8 byte count of the file, not its character count.
        Assert.Equal(Encoding.UTF8.GetByteCount(json), sent);
    }

    [Fact]
    public async Task J14_ContentBlob_DownloadedToTheAppDataFolder()
    {
        HeadlessHost.Start();
        string video = $"cprcontents_{NewId()}.mp4";
        // The blob is put there with the storage SDK directly, so the app code under test is only
        // the download and the size query.
        var container = new BlobServiceClient("UseDevelopmentStorage=true").GetBlobContainerClient("cprcontents");
        await container.CreateIfNotExistsAsync();
        await container.GetBlobClient(video).UploadAsync(new BinaryData(new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 }));
        string local = Path.Combine(FileSystem.AppDataDirectory, video);

        Assert.True(await ElleRelCloudServiceManagerV2.Instance.DownloadFileFromContainerAsync(local, video, "cprcontents"));
        Assert.Equal(new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 }, File.ReadAllBytes(local));
        Assert.Equal(8, await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(video, "cprcontents"));
        // A failed download leaves no file: the pages take an existing file for a downloaded one.
        Assert.False(await ElleRelCloudServiceManagerV2.Instance.DownloadFileFromContainerAsync(local + ".missing", NewId(), "cprcontents"));
        Assert.False(File.Exists(local + ".missing"));
    }

    [Fact]
    public async Task J15_GroupMessage_ArrivesAtTheOtherClientAsDeviceMessage()
    {
        HeadlessHost.Start();
        string group = NewId();
        // The app connects to a random group, so messages from other runs cannot reach it.
        MicroPlatformPubSub.Instance.Connect(group);
        // A second, separate client joins the same group to act as the other end.
        var other = new WebPubSubClient(new WebPubSubServiceClient("Endpoint=https://pubsub.example;AccessKey=<ACCESS_KEY>;Version=1.0;", "chatcpr").GetClientAccessUri());
        await other.StartAsync();
        await other.JoinGroupAsync(group);
        // RunContinuationsAsynchronously keeps the awaiting test code from running inline on the
        // client's receive thread when TrySetResult fires.
        var atOther = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Only a WakeUp message completes this, so the StandBy message sent into the same group is
        // not taken for it.
        other.GroupMessageReceived += e => { if (e.Message.Data.ToString().Contains("WakeUp")) atOther.TrySetResult(e.Message.Data.ToString()); return Task.CompletedTask; };
        var inProcess = new TaskCompletionSource<CPRDeviceCommand>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The messenger holds recipients weakly; this local keeps the handler registered for the
        // test and is the key for UnregisterAll.
        var recipient = new object();
        // Filtering on DeviceCode == group ignores device commands that come from other tests.
        WeakReferenceMessenger.Default.Register<DeviceMessage>(recipient, (_, m) => { if (m.Value.Data is CPRDeviceCommand c && c.DeviceCode == group) inProcess.TrySetResult(c); });
        try
        {
            // This checks the incoming direction: the other client sends StandBy, and the app must
            // publish it as a DeviceMessage.
            await other.SendToGroupAsync(group, BinaryData.FromString($"{{\"Result\":\"CPRDeviceCommand\",\"Data\":{{\"DeviceCode\":\"{group}\",\"Command\":\"StandBy\"}}}}"), WebPubSubDataType.Json);
            // This checks the outgoing direction: the app sends WakeUp, and the other client must
            // receive it.
            MicroPlatformPubSub.Instance.SendTo(group, "{\"Result\":\"CPRDeviceCommand\",\"Data\":{\"Command\":\"WakeUp\"}}");

            // Each direction waits at most 10 seconds, so a lost message fails the test instead of
            // hanging it.
            Assert.Equal("StandBy", (await inProcess.Task.WaitAsync(TimeSpan.FromSeconds(10))).Command);
            Assert.Contains("\"WakeUp\"", await atOther.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        }
    }

    // J16: the messaging service and the mail server (the host's stand-ins) get the message and the result
    // e-mail; with no service there, false.
    [Fact]
    public async Task J16_SendSMS_And_Email_ReachTheirServers_NoServiceAnswersFalse()
    {
        HeadlessHost.Start();
        using (var output = new Printed())
        {
            Assert.True(await SMSToolKit.SendSMS("TX_1800", "알림", "결과", "01000000000", "홍길동", "https://share.example/ishare?guid=1"));
            Assert.Contains("[sms] TX_1800 to 01000000000 (홍길동): 알림: 결과 https://share.example/ishare?guid=1", output.ToString());
            Assert.True(await AXIAPIController.EmailToCPRUser("DoNotReply@cprbooth.example", "hong@company.example", "심폐소생술(CPR)평가알림", "<p>결과</p>"));
            // Mail delivery is printed later, so the test polls up to 50 times every 100 ms (about
            // 5 s); the SMS line is already checked straight after SendSMS returns.
            for (int i = 0; i < 50 && !output.ToString().Contains("[mail] to hong@company.example: 심폐소생술(CPR)평가알림"); i++) await Task.Delay(100);
            Assert.Contains("[mail] to hong@company.example: 심폐소생술(CPR)평가알림", output.ToString());
        }
        // The current SMS host is saved and the variable is pointed at a local port with no
        // service, so SendSMS must answer false.
        string host = Environment.GetEnvironmentVariable("TALMERIX_SMS_HOST");
        Environment.SetEnvironmentVariable("TALMERIX_SMS_HOST", "http://127.0.0.1:9");
        try
        {
            Assert.False(await SMSToolKit.SendSMS("TX_1798", "취소", "예약 취소", "01000000000", "홍길동", null));
        }
        finally
        {
            // Restored in finally, so a failed assertion does not leave later SMS tests pointing
            // at the dead port.
            Environment.SetEnvironmentVariable("TALMERIX_SMS_HOST", host);
        }
    }

    [Fact]
    public async Task J17_LogEntry_ReachesTheLogTable()
    {
        // The fresh micro code is the PartitionKey of the log row, so Assert.Single finds exactly
        // this entry.
        string microcode = NewId();
        Assert.True(await LogServiceHelper.Instance.Log(microcode, "Error", nameof(CloudTests), "평가 업로드 실패"));

        // The log table is read directly through the Tables SDK, not through the app's logger.
        var table = new TableClient("UseDevelopmentStorage=true", "microplatformlogdatatable");
        var entry = Assert.Single(table.Query<LogItemEntity>(e => e.PartitionKey == microcode));
        Assert.Equal(("Error", nameof(CloudTests), "평가 업로드 실패"), (entry.Kind, entry.TargetObject, entry.Content));
    }

    // Progress<T> posts to a context; this one reports at once.
    class SyncProgress(Action<long> report) : IProgress<long>
    {
        /// <summary>
        /// Calls the callback on the reporting thread at once, with no synchronization context.
        /// </summary>
        public void Report(long value) => report(value);
    }
}
