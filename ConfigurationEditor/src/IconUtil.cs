using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ConfigurationEditor
{
	internal static class IconUtil
	{
		/// <summary>
		/// Converts a bitmap to a WPF image, keeping its transparency.
		/// </summary>
		public static ImageSource ToImageSource(Bitmap bitmap)
		{
			using (var stream = new MemoryStream())
			{
				bitmap.Save(stream, ImageFormat.Png);
				stream.Position = 0;

				var image = new BitmapImage();
				image.BeginInit();
				// Loaded at once, so the stream can be closed.
				image.CacheOption = BitmapCacheOption.OnLoad;
				image.StreamSource = stream;
				image.EndInit();
				return image;
			}
		}
	}
}
