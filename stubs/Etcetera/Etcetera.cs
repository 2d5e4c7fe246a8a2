// Stand-in for the camera, album and share plugin: the phone's camera, album and share sheet are not here.
// The chooser reads the picked picture's path from standard input; the share sheet is printed.
using System;
using System.IO;
using StbImageSharp;
using UnityEngine;

public static class EtceteraAndroidManager
{
	public static event Action<string> albumChooserSucceededEvent;
	public static event Action<string> photoChooserSucceededEvent;

	/// <summary>The phone's chooser: the next line is the picked picture's path; an empty line cancels.</summary>
	internal static void choose(bool album)
	{
		string path = Console.ReadLine();
		if(!string.IsNullOrEmpty(path))
		{
			(album ? albumChooserSucceededEvent : photoChooserSucceededEvent)?.Invoke(path);
		}
	}
}

public static class EtceteraAndroid
{
	public static void promptToTakePhoto(string name) => EtceteraAndroidManager.choose(false);

	public static void promptForPictureFromAlbum(string name) => EtceteraAndroidManager.choose(true);

	/// <summary>A texture of the picture's real width and height.</summary>
	public static Texture2D textureFromFileAtPath(string filePath)
	{
		using FileStream stream = File.OpenRead(filePath);
		ImageInfo info = ImageInfo.FromStream(stream).Value;
		return new Texture2D(info.Width, info.Height);
	}

	public static void shareWithNativeShareIntent(string text, string subject, string chooserText, string fullPathToImage)
	{
		Console.WriteLine("Device: share sheet: " + chooserText + " | " + subject + " | " + text + " | " + fullPathToImage);
	}
}
