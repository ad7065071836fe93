/*
 * Attached properties that set the picture of an Image or ImageBrush, either from a URI value or
 * from a resource key whose resource holds a URI. Both paths turn the value into a Uri and load a
 * BitmapImage. For an Image with an overlay key, a keyed image is drawn over the URI image. Other
 * target types are ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Welmeno.CardManager.Controls
{
	public static class ImageExtensions
	{
		public static readonly DependencyProperty OverlayImageSourceKeyProperty = DependencyProperty.RegisterAttached(
			"OverlayImageSourceKey", typeof(string), typeof(ImageExtensions),
			new UIPropertyMetadata(OnOverlayImageSourceKeyChanged)
		);

		public static string GetOverlayImageSourceKey(DependencyObject obj) =>
			(string)obj.GetValue(OverlayImageSourceKeyProperty);

		public static void SetOverlayImageSourceKey(DependencyObject obj, string value) =>
			obj.SetValue(OverlayImageSourceKeyProperty, value);

		private static void OnOverlayImageSourceKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Layers the two sources in a DrawingImage with second drawn over first, both stretched to
		/// first's size. For example, a 32x32 first and a 16x16 second both fill 32x32.
		/// </summary>
		public static void SetOverlay(Image image, ImageSource first, ImageSource second)
		{
			var g = new DrawingGroup();
			g.Children.Add(new ImageDrawing(first, new Rect(0, 0, first.Width, first.Height)));
			g.Children.Add(new ImageDrawing(second, new Rect(0, 0, first.Width, first.Height)));
			image.Source = new DrawingImage(g);
		}

		public static readonly DependencyProperty ImageSourceUriProperty = DependencyProperty.RegisterAttached(
			"ImageSourceUri", typeof(object), typeof(ImageExtensions),
			new UIPropertyMetadata(OnImageSourceUriChanged)
		);

		public static object GetImageSourceUri(DependencyObject obj) => obj.GetValue(ImageSourceUriProperty);
		public static void SetImageSourceUri(DependencyObject obj, object value) => obj.SetValue(ImageSourceUriProperty, value);

		public static readonly DependencyProperty ImageSourceKeyProperty = DependencyProperty.RegisterAttached(
			"ImageSourceKey", typeof(string), typeof(ImageExtensions),
			new FrameworkPropertyMetadata(OnImageSourceKeyChanged)
		);

		public static string GetImageSourceKey(DependencyObject obj) => (string)obj.GetValue(ImageSourceKeyProperty);

		public static void SetImageSourceKey(DependencyObject obj, string value) =>
			obj.SetValue(ImageSourceKeyProperty, value);

		private static void OnImageSourceKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Null, non-string and empty keys leave the current source as it is.
			string? key = e.NewValue as string;

			if (key != null && !string.IsNullOrEmpty(key))
			{
				// The found resource is handled like a URI value, so it only has an effect if it
				// is a string or Uri.
				var resource = TryFindResource(d, key);
				if (resource != null)
				{
					switch (d)
					{
						case Image image:
							SetImageSource(image, resource);
							break;
						case ImageBrush imageBrush:
							SetImageSource(imageBrush, resource);
							break;
					}
				}
			}
		}

		private static object? TryFindResource(DependencyObject d, string key)
		{
			switch (d)
			{
				case Image image:
					return image.TryFindResource(key);
				case ImageBrush imageBrush:
					// ImageBrush has no resource lookup of its own, so the search starts from the
					// main window; without one the result is null.
					return Application.Current.MainWindow?.TryFindResource(key);
			}

			return null;
		}

		private static void OnImageSourceUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var source = e.NewValue;

			switch (d)
			{
				case Image image:
					SetImageSource(image, source);
					break;
				case ImageBrush imageBrush:
					SetImageSource(imageBrush, source);
					break;
			}
		}

		private static void SetImageSource(Image image, object uriSource)
		{
			var uri = GetUri(uriSource);

			if (uri != null!)
			{
				// The overlay key is read only when the source changes, so it must already be set
				// to take effect.
				var resourceKey = GetOverlayImageSourceKey(image);
				if (resourceKey is string key)
				{
					var first = new BitmapImage(GetUri(TryFindResource(image, key)));
					var second = new BitmapImage(uri);
					// The arguments are swapped so the URI image is the bottom layer and sets the
					// size, with the keyed resource image on top.
					SetOverlay(image, second, first);
				}
				else
				{
					var imgSource = new BitmapImage(uri);
					image.Source = imgSource;
				}
			}
		}

		private static void SetImageSource(ImageBrush imageBrush, object uriSource)
		{
			var uri = GetUri(uriSource);

			if (uri != null)
			{
				var imgSource = new BitmapImage(uri);
				imageBrush.ImageSource = imgSource;
			}
		}

		private static Uri? GetUri(object uriSource)
		{
			switch (uriSource)
			{
				case string s:
					// A string must be an absolute URI, or the Uri constructor throws; any other
					// type gives null, and the caller then sets nothing.
					return new Uri(s);
				case Uri u:
					return u;
			}

			return null;
		}
	}
}
