// Stand-in for the screenshot plug-in: writes a blank white PNG of the screen (or rect) size and gives its path.
using System.IO;
using System.IO.Compression;
using UnityEngine;

public class ScreenShot
{
	private static ScreenShot instance;
	public static ScreenShot Instance {
		get {
			if (instance == null) instance = new ScreenShot();
			return instance;
		}
	}

	private int count;

	public void Take(System.Action<string> callback) {
		this.Write(Screen.width, Screen.height, callback);
	}

	public void TakeRect(Rect rect, System.Action<string> callback) {
		this.Write(Mathf.RoundToInt(rect.width), Mathf.RoundToInt(rect.height), callback);
	}

	private void Write(int width, int height, System.Action<string> callback) {
		width = Mathf.Max(1, width);
		height = Mathf.Max(1, height);
		this.count++;
		Directory.CreateDirectory(Application.persistentDataPath);
		string path = Path.Combine(Application.persistentDataPath, "screenshot_" + this.count + ".png");
		File.WriteAllBytes(path, WhitePng(width, height));
		Engine.Report("screenshot", path + " " + width + "x" + height);
		if (callback != null) callback(path);
	}

	// 8-bit RGB, every pixel white.
	private static byte[] WhitePng(int width, int height) {
		MemoryStream raw = new MemoryStream();
		using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true)) {
			byte[] row = new byte[1 + width * 3];
			for (int i = 1; i < row.Length; i++) row[i] = 0xFF; // row[0]: filter none
			for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
		}
		MemoryStream png = new MemoryStream();
		png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
		byte[] ihdr = new byte[13];
		PutInt(ihdr, 0, width);
		PutInt(ihdr, 4, height);
		ihdr[8] = 8;  // bit depth
		ihdr[9] = 2;  // colour type RGB
		Chunk(png, "IHDR", ihdr);
		Chunk(png, "IDAT", raw.ToArray());
		Chunk(png, "IEND", new byte[0]);
		return png.ToArray();
	}

	private static void Chunk(Stream s, string type, byte[] data) {
		byte[] buf = new byte[12 + data.Length];
		PutInt(buf, 0, data.Length);
		for (int i = 0; i < 4; i++) buf[4 + i] = (byte)type[i];
		data.CopyTo(buf, 8);
		PutInt(buf, 8 + data.Length, (int)Crc32(buf, 4, 4 + data.Length));
		s.Write(buf, 0, buf.Length);
	}

	private static void PutInt(byte[] b, int at, int v) {
		b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
	}

	// Bitwise CRC-32 (the PNG polynomial).
	private static uint Crc32(byte[] b, int start, int length) {
		uint c = 0xFFFFFFFF;
		for (int i = start; i < start + length; i++) {
			c ^= b[i];
			for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
		}
		return ~c;
	}
}
