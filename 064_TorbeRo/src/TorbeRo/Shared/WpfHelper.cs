using System.IO;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TorbeRo.Shared
{
    public static class WpfHelper
    {
        /// <summary>Runs the action now on the UI thread, or queues it there from another thread.</summary>
        public static void InvokeMethod(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }

        public static ImageSource IconToImageSource(System.Drawing.Icon icon) =>
            Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

        public static ImageSource BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            using var stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = stream;
            image.EndInit();
            return image;
        }

        /// <summary>The nearest ancestor of type T in the visual tree, or null.</summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            for (var parent = VisualTreeHelper.GetParent(child); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is T found)
                    return found;
            }
            return null;
        }
    }
}
