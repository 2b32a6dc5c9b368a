using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Azure.Storage.Blobs;
using CommunityToolkit.Maui.Views;
using DravaRen.Data;
using TalmeRix.Headless;
using TalmeRix.TableDataEntity.Specific;

namespace TalmeRix.Tests;

// J25 the certificate popup the kiosk page opens after an evaluation (photo -> PDF -> upload -> SMS link), against
// azurite and a local SMS service. CPRCofCManagerPopup runs the same steps and is not tested again.
public class CertificateTests
{
    [Fact]
    public async Task J25_Certificate_PhotoUploadedAndLinkTexted_WithoutTheFontNoPdf()
    {
        HeadlessHost.Start();
        string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), rowkey = Guid.NewGuid().ToString().ToUpper(), guid = Guid.NewGuid().ToString().ToUpper();
        File.Delete(Path.Combine(documents, "CPRData.pdf"));
        int port;
        using (var probe = new TcpListener(IPAddress.Loopback, 0)) { probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop(); }
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Environment.SetEnvironmentVariable("TALMERIX_SMS_HOST", $"http://127.0.0.1:{port}");
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(output));
        try
        {
            var sms = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("{\"result\":\"sent\"}"));
                context.Response.Close();
                return WebUtility.UrlDecode(context.Request.Url.Query);
            });
            var panel = HeadlessHost.Run(() => new TalmeRixKioskPublicModePage.CPREvalPanel { EvalUserName = "홍길동", CurrentAICPRDataItemEntity = new AICPRDataItemEntity(rowkey, guid), Data = new DataItem { Guid = guid } });
            panel.CurrentCPRDataParaser.TotalCPRLevel = 87.46;
            var popup = HeadlessHost.Run(() => new CPRCofCPublicManagerPopup(panel));
            var closed = HeadlessHost.Run(() => HeadlessHost.Window.Page.ShowPopupAsync(popup));
            for (int i = 0; i < 50 && HeadlessHost.Run(() => popup.CameraRecordInfo) == null; i++) await Task.Delay(100);
            HeadlessHost.Run(() => popup.FindByName<Editor>("editMobilePhoneNumber").Text = "01012345678");

            HeadlessHost.Run(() => popup.NavigateCommand.Execute("PrintAndSendCPRCofC"));

            Assert.Equal(true, await closed.WaitAsync(TimeSpan.FromSeconds(60)));
            string query = await sms.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Contains("ph=01012345678", query);
            Assert.Contains("홍길동님은", query);
            Assert.Contains("최종 87.5점", query);
            Assert.EndsWith($"url=https://www.certificates.example/cprcertificate?guid={guid}&rowkey={rowkey}", query);
            // The uploaded photo is the camera's snapshot stretched to 200x200.
            var photo = (await new BlobServiceClient("UseDevelopmentStorage=true").GetBlobContainerClient("axicprpublicdatacontainer").GetBlobClient(rowkey + ".png").DownloadContentAsync()).Value.Content.ToArray();
            Assert.Equal((200, 200), (BinaryPrimitives.ReadInt32BigEndian(photo.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(photo.AsSpan(20))));
            // The font is not in the tree: making it fails, the popup shows that in an alert, and no PDF is written.
            Assert.Contains("PdfTrueTypeFont", output.ToString().Split("[alert] Alert: CPRCofCPublicManagerPopup=")[1]);
            Assert.False(File.Exists(Path.Combine(documents, "CPRData.pdf")));
        }
        finally
        {
            Console.SetOut(console);
            Console.Write(output);
            Environment.SetEnvironmentVariable("TALMERIX_SMS_HOST", null);
        }
    }
}
