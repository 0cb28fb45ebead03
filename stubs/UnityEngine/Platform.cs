// Stand-in for the Unity engine's platform services, not the engine: the app's folders, the screen
// (an image that the host sets) and its capture, the device id, resources, the console and maths.
using System;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
	public static class Application
	{
		public static string persistentDataPath
		{
			get { return Folder("persistent"); }
		}

		public static string temporaryCachePath
		{
			get { return Folder("cache"); }
		}

		private static string Folder(string _name)
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ResultsScreen", _name)).FullName;
		}

		// Writes the screen's image as PNG to persistentDataPath/_fileName.
		public static void CaptureScreenshot(string _fileName)
		{
			using (var stream = File.Create(Path.Combine(persistentDataPath, _fileName)))
			{
				new ImageWriter().WritePng(Screen.image.m_pixels, Screen.width, Screen.height, ColorComponents.RedGreenBlueAlpha, stream);
			}
		}
	}

	public static class Screen
	{
		public static Texture2D image;

		public static int width
		{
			get { return image.width; }
		}

		public static int height
		{
			get { return image.height; }
		}
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get { return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName; }
		}
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public static class Resources
	{
		// Reads a text resource from the Resources folder beside the build output.
		public static Object Load(string _path)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", _path + ".txt");
			return File.Exists(file) ? new TextAsset { name = _path, text = File.ReadAllText(file) } : null;
		}
	}

	public static class Debug
	{
		public static void Log(object _message)
		{
			Console.WriteLine(_message);
		}
	}

	public static class Mathf
	{
		public static int RoundToInt(float _value)
		{
			return (int)Math.Round(_value);
		}
	}
}
