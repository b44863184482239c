using System;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace Galdarix.ImageUtilities
{
	/// <summary>
	/// Scales the camera's grayscale pixels to width x height on a background thread.
	/// </summary>
	public class ImageProcessor
	{
		private Thread m_Thread;
		private volatile bool m_IsFinished = false;
		private byte[] m_PixelData = null;

		public bool IsFinished { get { return m_IsFinished; } }
		public byte[] PixelData { get { return m_PixelData; } }

		public ImageProcessor(Image image, int width, int height)
		{
			byte[] pixels = image.Pixels;
			int widthIn = image.Width;
			int heightIn = image.Height;
			m_Thread = new Thread(() =>
			{
				try
				{
					m_PixelData = new Resize(pixels, widthIn, heightIn, width, height).get_result();
				}
				catch (Exception)
				{
					// PixelData stays null: an exception must not end the process from this thread.
				}
				m_IsFinished = true;
			});
			m_Thread.IsBackground = true;
			m_Thread.Start();
		}

		public void CleanThread()
		{
			if (null != m_Thread)
			{
				m_Thread.Join();
				m_Thread = null;
			}
		}
	}

	/// <summary>
	/// Unzips a downloaded package into a folder on a background thread; ZipResult 0 on success.
	/// </summary>
	public class ZipFactory
	{
		private Thread m_Thread;
		private volatile bool m_IsFinished = false;
		private int m_ZipResult = -1;

		public bool IsFinished { get { return m_IsFinished; } }
		public int ZipResult { get { return m_ZipResult; } }

		public void Decompress(byte[] zipBytes, string folder)
		{
			m_Thread = new Thread(() =>
			{
				try
				{
					using (ZipArchive zip = new ZipArchive(new MemoryStream(zipBytes)))
						zip.ExtractToDirectory(folder, true);
					m_ZipResult = 0;
				}
				catch (Exception)
				{
					m_ZipResult = 1;
				}
				m_IsFinished = true;
			});
			m_Thread.IsBackground = true;
			m_Thread.Start();
		}

		public void Clear()
		{
			if (null != m_Thread)
			{
				m_Thread.Join();
				m_Thread = null;
			}
		}
	}
}
