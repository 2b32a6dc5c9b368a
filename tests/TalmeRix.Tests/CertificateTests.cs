/*
 * Opens the certificate popup over a kiosk evaluation panel, fills in the phone number and presses
 * its print-and-send button, then checks three results. The texted link is read from the printed
 * console output, the uploaded photo from the emulated blob store, and the trainee's name from the
 * PDF left in the documents folder. The popup's awaited close result is what shows that the whole
 * chain finished.
 */
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Azure.Storage.Blobs;
using CommunityToolkit.Maui.Views;
using DravaRen.Data;
using TalmeRix.Headless;
using TalmeRix.TableDataEntity.Specific;

namespace TalmeRix.Tests;

// J25 the certificate popup the kiosk page opens after an evaluation (photo -> PDF -> upload -> SMS link), against
// azurite and the host's messaging stand-in. CPRCofCManagerPopup runs the same steps and is not tested again.
public class CertificateTests
{
    [Fact]
    public async Task J25_Certificate_PdfMade_PhotoUploaded_LinkTexted()
    {
        HeadlessHost.Start();
        // The row key and guid are random and upper-cased because they appear, in that form, in
        // the texted link and in the blob name checked below.
        string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), rowkey = Guid.NewGuid().ToString().ToUpper(), guid = Guid.NewGuid().ToString().ToUpper();
        string pdf = Path.Combine(documents, "CPRData.pdf");
        // Deleting the old file makes sure the PDF read at the end was written by this run.
        File.Delete(pdf);
        using (var output = new Printed())
        {
            var panel = HeadlessHost.Run(() => new TalmeRixKioskPublicModePage.CPREvalPanel { EvalUserName = "홍길동", CurrentAICPRDataItemEntity = new AICPRDataItemEntity(rowkey, guid), Data = new DataItem { Guid = guid } });
            // This total is what the SMS shows rounded to one decimal: 87.46 becomes "87.5".
            panel.CurrentCPRDataParaser.TotalCPRLevel = 87.46;
            var popup = HeadlessHost.Run(() => new CPRCofCPublicManagerPopup(panel));
            var closed = HeadlessHost.Run(() => HeadlessHost.Window.Page.ShowPopupAsync(popup));
            // Polls for up to 5 s (50 × 100 ms) until the popup has its camera info, before the
            // number is typed and the button pressed.
            for (int i = 0; i < 50 && HeadlessHost.Run(() => popup.CameraRecordInfo) == null; i++) await Task.Delay(100);
            HeadlessHost.Run(() => popup.FindByName<Editor>("editMobilePhoneNumber").Text = "01012345678");

            HeadlessHost.Run(() => popup.NavigateCommand.Execute("PrintAndSendCPRCofC"));

            // The popup closes with true only after the PDF, the upload and the SMS are done; 60 s
            // bounds the wait.
            Assert.Equal(true, await closed.WaitAsync(TimeSpan.FromSeconds(60)));
            // Takes the text after the first "[sms] " marker up to the end of its line.
            string sms = output.ToString().Split("[sms] ")[1].Split('\n')[0];
            Assert.StartsWith("TX_1800 to 01012345678 (홍길동)", sms);
            Assert.Contains("최종 87.5점", sms);
            Assert.EndsWith($" https://www.certificates.example/cprcertificate?guid={guid}&rowkey={rowkey}", sms);
            // The uploaded photo is the camera's snapshot stretched to 200x200.
            var photo = (await new BlobServiceClient("UseDevelopmentStorage=true").GetBlobContainerClient("axicprpublicdatacontainer").GetBlobClient(rowkey + ".png").DownloadContentAsync()).Value.Content.ToArray();
            // A PNG keeps its width and height as big-endian 32-bit integers at bytes 16 and 20,
            // in its IHDR chunk.
            Assert.Equal((200, 200), (BinaryPrimitives.ReadInt32BigEndian(photo.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(photo.AsSpan(20))));
            // The certificate PDF, with the trainee's name among the characters its font maps (in deflated streams).
            byte[] bytes = File.ReadAllBytes(pdf);
            string Inflate(int at)
            {
                // Skips the two-byte zlib header so DeflateStream reads the raw deflate data; a
                // stream that is not deflated gives an empty string.
                try { return new StreamReader(new DeflateStream(new MemoryStream(bytes, at + 2, bytes.Length - at - 2), CompressionMode.Decompress), Encoding.Latin1).ReadToEnd(); }
                catch (InvalidDataException) { return ""; }
            }
            // Every dictionary ending in ">>\nstream\n" starts a stream; each one is inflated and
            // the results are joined into one searchable text.
            string text = string.Concat(Regex.Matches(Encoding.Latin1.GetString(bytes), ">>\nstream\n").Select(m => Inflate(m.Index + m.Length)));
            // Each character's code, as four hex digits, must appear as the target of a ToUnicode
            // map entry such as "><D64D>".
            Assert.All("홍길동", c => Assert.Contains($"><{(int)c:X4}>", text));
        }
    }
}
