/*
 * Shows a vector image in an Image control from a URL that points at XAML markup. When the
 * behavior attaches or ImageUrl changes, it derives a resource key from the URL and uses a
 * matching DrawingImage from the application resources. Otherwise it downloads the markup on a
 * thread-pool task, rejects markup that builds anything outside System.Windows.Media, and parses
 * and assigns the image on the UI thread. Download and validation failures are logged as warnings
 * when a LoggerFactory was set before attachment.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Extensions.Logging;
using Microsoft.Xaml.Behaviors;

namespace PelvaZo.Behaviors
{
    /// <summary>
    /// Behavior for displaying <see cref="DrawingImage"/> images retrieved by a url.
    /// </summary>
    internal class RemoteImageBehavior : Behavior<Image>
    {
        /// <summary>
        /// Logger provider for this behavior.
        /// </summary>
        public static readonly DependencyProperty LoggerFactoryProperty = DependencyProperty.Register(
            "LoggerFactory", typeof(ILoggerFactory), typeof(RemoteImageBehavior));

        public ILoggerFactory LoggerFactory
        {
            get { return (ILoggerFactory) GetValue(LoggerFactoryProperty); }
            set { SetValue(LoggerFactoryProperty, value); }
        }

        /// <summary>
        /// Image url to be shown on image control.
        /// </summary>
        public static readonly DependencyProperty ImageUrlProperty =
            DependencyProperty.Register("ImageUrl", typeof(string), typeof(RemoteImageBehavior), 
                new PropertyMetadata(
                    (s, e) =>
                    {
                        // Runs on every ImageUrl change; an empty or whitespace URL leaves the
                        // current image in place.
                        if (!(s is RemoteImageBehavior behavior)) return;
                        if (!(e.NewValue is string url)) return;
                        if (string.IsNullOrWhiteSpace(url)) return;
                        // Before the behavior is attached, OnAttached loads the url.
                        if (behavior.AssociatedObject == null) return;

                        if (!behavior.TryLoadLocalImage(url))
                        {
                            behavior.LoadImageConcurrently(url);
                        }
                    }));
        public string ImageUrl
        {
            get { return (string)GetValue(ImageUrlProperty); }
            set { SetValue(ImageUrlProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            // The logger is created only here, so a LoggerFactory set after attachment is never
            // used, and messages are dropped while the logger is null.
            _logger = LoggerFactory?.CreateLogger<RemoteImageBehavior>();

            var url = ImageUrl;
            if (string.IsNullOrWhiteSpace(url)) return;

            // Try to load local image
            if (!TryLoadLocalImage(url))
            {
                LoadImageConcurrently(url);
            }
        }

        /// <summary>
        /// The download runs on the thread pool without being awaited, and the continuation runs
        /// only when the task faults, logging the flattened exception.
        /// </summary>
        private Task LoadImageConcurrently(string imageUrl) =>
            Task.Run(() => LoadImageAsync(imageUrl))
            .ContinueWith(x => _logger?.Error(x.Exception?.Flatten(), ""),
                TaskContinuationOptions.OnlyOnFaulted);

        private async Task LoadImageAsync(string imageUrl)
        {
            if (string.IsNullOrWhiteSpace(imageUrl))
                return;

            try
            {
                // Uri needs an absolute URL; a relative or malformed one throws and is logged by
                // the catch below.
                var response = await _httpClient.GetAsync(new Uri(imageUrl));

                response.EnsureSuccessStatusCode();

                var xamlContent = await response.Content.ReadAsStringAsync();
                // The downloaded markup may only build drawing objects, never other types.
                if (!IsDrawingOnly(xamlContent))
                    throw new InvalidDataException("The image markup holds more than drawing objects.");

                // The DrawingImage is parsed and assigned on the dispatcher thread because the
                // Image control belongs to that thread.
                await Dispatcher.InvokeAsync(() =>
                {
                    // The cast requires the root element of the markup to be a DrawingImage.
                    var drawingImage = (DrawingImage) XamlReader.Parse(xamlContent);
                    AssociatedObject.Source = drawingImage;
                });
            }
            catch (Exception e)
            {
                _logger?.Warning(e, $"Failed to retrieve image from url: [{imageUrl}]");
            }
        }

        /// <summary>
        /// True when every object the markup builds is a System.Windows.Media type (drawings,
        /// geometries, brushes, pens, transforms) and it uses no XAML directive beyond collection
        /// items and initialization text, so loading it can create nothing else.
        /// </summary>
        private static bool IsDrawingOnly(string xaml)
        {
            // Malformed XML makes Read throw, and the catch in LoadImageAsync logs it.
            using var reader = new System.Xaml.XamlXmlReader(new StringReader(xaml), XamlReader.GetWpfSchemaContext());
            while (reader.Read())
            {
                // Because && binds tighter than ||, markup is rejected at the first object whose
                // CLR type is outside System.Windows.Media or has no CLR type, or at the first
                // directive other than the two allowed ones, such as x:Name or x:Class.
                if (reader.NodeType == System.Xaml.XamlNodeType.StartObject && reader.Type.UnderlyingType?.Namespace != typeof(DrawingImage).Namespace
                    || reader.NodeType == System.Xaml.XamlNodeType.StartMember && reader.Member.IsDirective
                        && reader.Member != System.Xaml.XamlLanguage.Items && reader.Member != System.Xaml.XamlLanguage.Initialization)
                    return false;
            }
            return true;
        }

        private bool TryLoadLocalImage(string imageUrl)
        {
            // The theme is "dark" only when the URL contains "_dark_"; every other URL is treated
            // as light.
            var theme = imageUrl.Contains("_dark_") ? "dark" : "light";

            // The key is the text after the last theme marker, cut before the first ".xaml". For
            // example, "icons/app_dark_logo.xaml" splits to "logo.xaml" and then to "logo".
            // Without a marker, the whole URL up to ".xaml" becomes the key.
            var key = imageUrl
                .Split($"_{theme}_", StringSplitOptions.None)
                .Last()
                .Split(".xaml", StringSplitOptions.None)
                .First();

            var resources = Application.Current.Resources;
            if (!resources.Contains(key))
                return false;

            // The resource stored under that key is cast to DrawingImage, so it must be one.
            AssociatedObject.Source = (DrawingImage)resources[key];
            return true;
        }

        private readonly HttpClient _httpClient = new HttpClient();
        private ILogger<RemoteImageBehavior> _logger;
    }
}
