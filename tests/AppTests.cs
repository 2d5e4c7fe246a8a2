using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using StbImageWriteSharp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in's scene, pointer and standard input are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The jobs, through the example host's scene and typed taps.</summary>
public class AppTests
{
    readonly StringWriter output = new StringWriter();
    AppManager app;

    void Load(string submitURL = null)
    {
        // Redirected before the scene is built, so what OnEnable and Start print is captured too.
        Console.SetOut(output);
        app = Host.LoadScene(submitURL);
    }

    void Tap(string line, string input = null)
    {
        // With no input the chooser reads null and cancels.
        Console.SetIn(new StringReader(input ?? string.Empty));
        Host.Tap(app, line);
    }

    static GameObject Find(string name) => GameObject.Find(name);
    static float PanelX(string panel) => Find(panel).transform.localPosition.x;
    static Transform OnPic => Find("StickersOnPic").transform;

    /// <summary>A JPEG of the size, with an EXIF segment holding the orientation after its first segment when one is given.</summary>
    public static string Jpeg(int width, int height, ushort orientation = 0, bool littleEndian = true)
    {
        MemoryStream stream = new MemoryStream();
        new ImageWriter().WriteJpg(new byte[width * height * 3], width, height, ColorComponents.RedGreenBlue, stream, 90);
        List<byte> jpeg = stream.ToArray().ToList();
        // With orientation 0 no EXIF segment is written, so ExifReader leaves Orientation at 0.
        if (orientation != 0)
        {
            List<byte> tiff = new List<byte>(Encoding.ASCII.GetBytes(littleEndian ? "II" : "MM"));
            // On a little-endian machine the first size bytes are the value's low bytes, kept for
            // II and reversed for MM.
            void Put(uint value, int size)
            {
                byte[] bytes = BitConverter.GetBytes(value)[..size];
                tiff.AddRange(littleEndian ? bytes : bytes.Reverse());
            }
            // 42, IFD0 at 8 with two SHORT entries, ImageWidth then Orientation, and no next IFD.
            Put(42, 2); Put(8, 4); Put(2, 2);
            // Each entry is 12 bytes: tag, type 3, count 1, the value in its first two bytes and
            // two padding bytes, so ExifReader finds it at entry + 8.
            Put(0x0100, 2); Put(3, 2); Put(1, 4); Put((uint)width, 2); Put(0, 2);
            Put(0x0112, 2); Put(3, 2); Put(1, 4); Put(orientation, 2); Put(0, 2);
            Put(0, 4);
            // The TIFF block is 38 bytes, so the length field is 46: itself, the six Exif bytes
            // and the block, high byte first.
            byte[] segment = [0xFF, 0xE1, (byte)((tiff.Count + 8) >> 8), (byte)(tiff.Count + 8), .. "Exif\0\0"u8, .. tiff];
            // Bytes 4 and 5 hold the length of the segment after SOI, counted from byte 4, so a
            // length of 16 puts the EXIF segment at byte 20.
            jpeg.InsertRange(4 + jpeg[4] * 256 + jpeg[5], segment);
        }
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
        File.WriteAllBytes(path, jpeg.ToArray());
        return path;
    }

    [Fact]
    public void StartFillsBothPoolsAndHooksTheChooser()
    {
        Load();
        // After Start the sticker pool holds 200 entries and the ready pool 25.
        Assert.Equal(200, Find("StickerPoolContainer").transform.childCount);
        Assert.Equal(25, Find("SelectedStickerPoolContainer").transform.childCount);
        Assert.Contains("OnEnable", output.ToString());
        // A cancelled chooser picks nothing.
        Tap("SelectCamera");
        Assert.Equal(0, PanelX("Panel-MainMenu"));
        Assert.DoesNotContain("textureLoaded", output.ToString());
    }

    /// <summary>
    /// Each row gives chooser, size, orientation tag and byte order, then FinalImage's expected
    /// turn and scale and FinalStamp's turn; 0.75 is 300/400 and 0.5625 is 900/1600.
    /// </summary>
    [Theory]
    [InlineData("SelectCamera", 400, 300, 6, true, 270, 1.8f, 0.75f, 0)]
    [InlineData("SelectGallery", 300, 400, 8, false, 270, -1.34f, -1f, 0)]
    [InlineData("SelectGallery", 400, 300, 3, false, 270, -1.8f, -0.75f, 270)]
    [InlineData("SelectGallery", 1600, 900, 1, true, 270, 1.78f, 0.5625f, 270)]
    [InlineData("SelectGallery", 900, 1600, 0, true, 0, 1f, 1f, 0)]
    [InlineData("SelectGallery", 1600, 900, 0, true, 270, 1.78f, 0.5625f, 0)]
    public void PhotoInIsTurnedScaledAndShown(string chooser, int width, int height, ushort orientation, bool littleEndian, float imageTurn, float scaleX, float scaleY, float stampTurn)
    {
        Load();
        Tap(chooser, Jpeg(width, height, orientation, littleEndian));
        Transform image = Find("FinalImage").transform;
        Assert.Equal(imageTurn, image.localRotation.eulerAngles.z);
        Assert.Equal(new Vector3(scaleX, scaleY, 1), image.localScale);
        Assert.Equal(width, ((Texture2D)image.GetComponent<RawImage>().texture).width);
        Assert.Equal(stampTurn, Find("FinalStamp").transform.rotation.eulerAngles.z);
        Assert.Equal(1440, PanelX("Panel-MainMenu"));
        Assert.Equal(0, PanelX("Panel-Composite"));
        Assert.Equal(0, PanelX("Panel-Sticker"));
    }

    [Fact]
    public void APhotoWithoutAUsableOrientationKeepsNoTurnFromTheOneBefore()
    {
        Load();
        // Each photo follows a picture turned by orientation 3 and a reset; neither a tagless
        // square nor orientation 5, which ExifOrientation does not name, may keep that turn.
        foreach (string photo in new[] { Jpeg(900, 900), Jpeg(300, 400, 5) })
        {
            Tap("SelectGallery", Jpeg(400, 300, 3));
            Tap("reset");
            Tap("SelectGallery", photo);
            Assert.Equal(0, Find("FinalImage").transform.localRotation.eulerAngles.z);
            Assert.Equal(0, Find("FinalStamp").transform.rotation.eulerAngles.z);
        }
    }

    [Fact]
    public void ANonJpegThrowsAndLeavesTheMenu()
    {
        Load();
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "not a picture");
        // ExifReader throws FormatException for a file not starting with FF D8, and Host passes it
        // on unwrapped.
        Assert.Throws<FormatException>(() => Tap("SelectGallery", path));
        Assert.Equal(0, PanelX("Panel-MainMenu"));
    }

    [Fact]
    public void LinksOpenTheirPages()
    {
        Load();
        Tap("SelectFollow");
        Tap("SelectLILY");
        Assert.Contains("page opened: https://www.social-page.example/photo-page", output.ToString());
        Assert.Contains("page opened: http://www.organisation.example", output.ToString());
    }

    [Fact]
    public void ACategoryIsLaidOutInTwoColumns()
    {
        Load();
        // Foods first, so the count below shows its entries are replaced, not added to.
        Tap("selectCategory Foods");
        Tap("selectCategory Animals");
        Assert.Equal("Animals", Find("StickerCategoryName").GetComponent<Text>().text);
        Assert.Equal(3, Find("StickerSelectionDisplayContent").transform.childCount);
        // Two columns at x -360 and 360, rows 250 apart from y -150, so entry 2 opens the second
        // row.
        Assert.Equal(new Vector3(-360, -150, 0), Find("Sticker0").transform.localPosition);
        Assert.Equal(new Vector3(360, -150, 0), Find("Sticker1").transform.localPosition);
        Assert.Equal(new Vector3(-360, -400, 0), Find("Sticker2").transform.localPosition);
        Assert.Equal("Animals2", Find("Sticker2").GetComponent<Image>().sprite.name);
        // An unknown category changes nothing.
        Tap("selectCategory Cars");
        Assert.Equal("Animals", Find("StickerCategoryName").GetComponent<Text>().text);
        Assert.Equal(3, Find("StickerSelectionDisplayContent").transform.childCount);
    }

    [Fact]
    public void StickersArePlacedUpToTheCap()
    {
        Load();
        Tap("selectCategory Landmarks");
        Tap("selectSticker Sticker1");
        Assert.Equal("Landmarks1", OnPic.GetChild(0).GetComponent<Image>().sprite.name);
        Assert.Equal("StickerOnPicID1", OnPic.GetChild(0).name);
        Assert.Equal(0, PanelX("Panel-StickerManipulate"));
        Tap("selectCategory Random");
        Assert.NotEqual("StickerInvisi", OnPic.GetChild(1).GetComponent<Image>().sprite.name);
        // One sticker, the random one and 24 here make 26 attempts, one more than the ready pool's
        // 25, which ends empty.
        for (int t = 2; t < 26; t++)
        {
            Tap("selectSticker Sticker0");
        }
        Assert.Equal(25, OnPic.childCount);
        Assert.Equal(0, Find("SelectedStickerPoolContainer").transform.childCount);
    }

    [Fact]
    public void TheLastStickerIsEdited()
    {
        Load();
        Tap("selectCategory Flowers");
        Tap("selectSticker Sticker0");
        Tap("selectSticker Sticker1");
        Transform first = OnPic.GetChild(0), last = OnPic.GetChild(1);
        Tap("stickerFlipHor");
        Tap("stickerFlipVert");
        Assert.Equal(new Vector3(-1, -1, 1), last.localScale);
        Tap("stickerRotateClockwise");
        // A clockwise step is -45 degrees, read back as 315; two anticlockwise steps then give 45.
        Assert.Equal(315, last.localRotation.eulerAngles.z);
        Tap("stickerRotateAntiClockwise");
        Tap("stickerRotateAntiClockwise");
        Assert.Equal(45, last.localRotation.eulerAngles.z);
        for (int t = 0; t < 12; t++)
        {
            Tap("stickerSizeUp");
        }
        // After twelve steps up the scale lies between 1.5 and 1.61, and after twenty down between
        // 0.39 and 0.5; the flipped axes keep their minus sign.
        Assert.InRange(last.localScale.z, 1.5f, 1.61f);
        Assert.Equal(-last.localScale.z, last.localScale.x);
        for (int t = 0; t < 20; t++)
        {
            Tap("stickerSizeDown");
        }
        Assert.InRange(last.localScale.z, 0.39f, 0.5f);
        Assert.Equal(-last.localScale.z, last.localScale.y);
        // Only the last placed sticker moves, and it stays half a sticker above the bottom edge.
        Tap("OnDrag StickerOnPicID1 300 900");
        // The drag named the first sticker, yet it has not moved.
        Assert.Equal(new Vector3(720, 1280, 0), first.position);
        Tap("OnDrag StickerOnPicID2 300 10");
        Assert.Equal(new Vector3(300, 100, 0), last.position);
        Tap("clearSticker");
        Assert.Equal("StickerInvisi", last.GetComponent<Image>().sprite.name);
        Assert.Equal(Vector3.zero, last.localPosition);
        Tap("stickerCancel");
        Assert.Equal(1, OnPic.childCount);
        // Cancelling returns the sticker to the ready pool, leaving only the first on the picture.
        Assert.Equal(Find("SelectedStickerPoolContainer").transform, last.parent);
    }

    [Fact]
    public void AStampIsChosen()
    {
        Load();
        Tap("selectStamp Stamp2");
        Assert.Equal("Stamp2", Find("FinalStamp").GetComponent<Image>().sprite.name);
        Assert.Equal(1440, PanelX("Panel-StampSelect"));
        Assert.Equal(0, PanelX("Panel-WishInput"));
    }

    /// <summary>
    /// Port 0 lets the system pick a free port, released again so the server or the failing upload
    /// can use it.
    /// </summary>
    static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task ThePictureIsSavedAndSubmitted()
    {
        string url = "http://127.0.0.1:" + FreePort() + "/";
        using HttpListener server = new HttpListener();
        server.Prefixes.Add(url);
        server.Start();
        Task<string> received = Task.Run(() =>
        {
            HttpListenerContext context = server.GetContext();
            // Latin-1 maps each byte to one character, so the JPEG's bytes can be searched for in
            // the body as text.
            string body = new StreamReader(context.Request.InputStream, Encoding.Latin1).ReadToEnd();
            context.Response.Close();
            return body;
        });
        Load(url + "arSubmit.php");
        Tap("type WishInput Happy days");
        Tap("type EmailInput ann@example.org");
        Tap("scheduleScreenShot");
        string log = output.ToString();
        // The file name is taken from the first printed path under /sdcard/Pictures/, up to the
        // next closing parenthesis.
        string name = log.Split("/sdcard/Pictures/")[1].Split(')')[0];
        string path = "/sdcard/Pictures/" + name;
        // The name is Photo+, then ddMMyyyyHHmmss, then .jpg, so [6..^4] leaves the time taken.
        DateTime taken = DateTime.ParseExact(name[6..^4], "ddMMyyyyHHmmss", CultureInfo.InvariantCulture);
        Assert.InRange(DateTime.Now - taken, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        byte[] picture = File.ReadAllBytes(path);
        File.Delete(path);
        Assert.Contains("ACTION_MEDIA_SCANNER_SCAN_FILE", log);
        Assert.Contains("Image Uploaded and Data Submited!", log);
        Assert.Contains("sound played", log);
        string body = await received;
        Assert.Contains("name=file; filename=" + name, body);
        Assert.Contains(Encoding.Latin1.GetString(picture), body);
        // Each text field is one multipart part, its value between the blank line after the
        // headers and CRLF.
        foreach (string field in new[] { "Happy days", "ann@example.org", "Photo+", name[6..^4] })
        {
            Assert.Contains("\r\n\r\n" + field + "\r\n", body);
        }
        Assert.Equal(0, Find("WhiteFlash").GetComponent<Image>().color.a);
        Assert.Equal(0, PanelX("Panel-End"));
    }

    [Fact]
    public void AFailedUploadStillEndsAndThePictureIsShared()
    {
        // Nothing listens on the free port, so the post fails and WWW records an error instead of
        // throwing.
        Load("http://127.0.0.1:" + FreePort() + "/arSubmit.php");
        Tap("type WishInput All the best");
        Tap("scheduleScreenShot");
        Assert.DoesNotContain("Image Uploaded", output.ToString());
        Assert.Equal(0, PanelX("Panel-End"));
        Tap("shareClicked");
        string share = output.ToString().Split("share sheet: ")[1];
        // The share line is chooser text, subject, text and path, so the fourth part is the
        // picture's path.
        string path = share.Split(" | ")[3].Trim();
        File.Delete(path);
        Assert.StartsWith("Share Your PHOTO+ | Happy SG50 ! | All the best | /sdcard/Pictures/Photo+", share);
    }

    [Fact]
    public void ResetClearsEverythingForTheNextPhoto()
    {
        Load();
        Tap("SelectGallery", Jpeg(400, 300));
        Tap("selectCategory Foods");
        Tap("selectSticker Sticker0");
        Tap("selectSticker Sticker2");
        Tap("selectStamp Stamp1");
        Tap("type NameInput Ann");
        Tap("reset");
        // Reset empties the picture and returns both placed stickers to the ready pool of 25.
        Assert.Equal(0, OnPic.childCount);
        Assert.Equal(25, Find("SelectedStickerPoolContainer").transform.childCount);
        Assert.Null(Find("FinalImage").GetComponent<RawImage>().texture);
        Assert.Equal("DefaultStamp", Find("FinalStamp").GetComponent<Image>().sprite.name);
        Assert.Equal(string.Empty, Find("NameInput").GetComponent<InputField>().text);
        Tap("selectSticker Sticker1");
        // The category chosen before the reset still supplies the stickers.
        Assert.Equal("Foods1", OnPic.GetChild(0).GetComponent<Image>().sprite.name);
    }
}
