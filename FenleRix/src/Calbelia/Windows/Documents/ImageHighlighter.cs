/*
 * Shows an image and overlays rounded, magnifying highlight adorners on regions given in the
 * source image's coordinates. Setting Drawables or Source, loading, and layout or size changes all
 * lead into Refresh, which clears the adorners and builds one RoundedDrawableRect per
 * DrawableRect, scaled to the image's rendered size. Mouse moves anywhere in the hosting window
 * highlight the region under the pointer and raise its z-order. A mouse-up inside a highlighted
 * region raises RegionActivated with that region's scaled copy, which carries the original
 * drawable's Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Calbelia.Windows.Media;

namespace Calbelia.Windows.Documents
{
	public static class AdornerExtensions
	{
		/// <summary>
		/// Reaches the adorner layer's non-public SetAdornerZOrder through reflection; a higher
		/// zIndex draws the adorner above lower ones in the same layer.
		/// </summary>
		public static void SetZIndex(this Adorner adorner, int zIndex)
		{
			var layer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);

			var info = layer.GetType()
							.GetMethod("SetAdornerZOrder",
										System.Reflection.BindingFlags.Instance |
										System.Reflection.BindingFlags.NonPublic);

			info.Invoke(layer, new object[] { adorner, zIndex });
		}
	}

	/// <summary>
	/// Adorner that hands all of its drawing to its IDrawable and passes it the adorned element so
	/// it can paint from that element's visual.
	/// </summary>
	public class Highlighter : Adorner
	{
		public Highlighter(UIElement adornedElement, IDrawable drawable)
			: base(adornedElement)
		{
			this.Drawable = drawable;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			this.Drawable.OnRender(this.AdornedElement, drawingContext);
		}

		public IDrawable Drawable
		{
			get;
			private set;
		}
	}

	public partial class ImageHighlighter
	{
		/// <summary>
		/// Maps each drawable currently shown to its adorner; the keys are the scaled copies built
		/// by Refresh, not the caller's Drawables.
		/// </summary>
		private readonly Dictionary<IDrawable, Adorner> _adorners = new Dictionary<IDrawable, Adorner>();

		/// <summary>
		/// Window whose mouse events were subscribed in OnLoaded, kept so OnUnloaded detaches from
		/// that same instance.
		/// </summary>
		private Window _window;

		public ImageHighlighter()
		{
            InitializeComponent();

            // In the designer no Loaded/Unloaded handlers are attached, so no adorners or window
            // hooks are created there.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
            	return;
            }

            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;
		}

		public ImageSource Source
    	{
    		get { return GetImageSource(this); }
    		set { SetImageSource(this, value); }
    	}

    	public static readonly DependencyProperty SourceProperty =
    		DependencyProperty.RegisterAttached("Source",
				typeof(ImageSource),
    			typeof(ImageHighlighter),
    			new UIPropertyMetadata(null, OnSourceChanged));

    	public IEnumerable<IDrawable> Drawables
    	{
    		get { return GetDrawables(this); }
    		set { SetDrawables(this, value); }
    	}

    	public static readonly DependencyProperty DrawablesProperty =
    		DependencyProperty.RegisterAttached("Drawables",
				typeof(IEnumerable<IDrawable>),
    			typeof(ImageHighlighter),
    			new UIPropertyMetadata(null, OnDrawablesChanged));

		public event EventHandler<EventArgs<IDrawable>> RegionActivated;

    	public static ImageSource GetImageSource(DependencyObject obj)
		{
			return obj.GetValue(SourceProperty) as ImageSource;
		}

		public static void SetImageSource(DependencyObject obj, ImageSource value)
		{
			obj.SetValue(SourceProperty, value);
		}

		private static void OnSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
        	// A null source leaves Img showing its previous image and leaves the adorners
        	// untouched.
        	if (e.NewValue == null)
        	{
        		return;
        	}

            var highlighter = sender as ImageHighlighter;
            highlighter.Img.Source = e.NewValue as ImageSource;
            // Refresh is queued at Loaded priority so it runs after layout has sized Img for the
            // new source. It is skipped when not loaded, because OnLoaded refreshes anyway.
            highlighter.Dispatcher.BeginInvoke(new Action(() => { if (highlighter.IsLoaded) highlighter.Refresh(); }), DispatcherPriority.Loaded);
        }

        public static IEnumerable<IDrawable> GetDrawables(DependencyObject obj)
		{
			return obj.GetValue(DrawablesProperty) as IEnumerable<IDrawable>;
		}

		public static void SetDrawables(DependencyObject obj, IEnumerable<IDrawable> value)
		{
			obj.SetValue(DrawablesProperty, value);
		}

		private static void OnDrawablesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var @this = sender as ImageHighlighter;

			if (e.NewValue == null)
			{
				// Clearing needs the adorner layer, so it happens only once loaded; OnLoaded's
				// Refresh later rebuilds from the current value.
				if (@this.IsLoaded) @this.Clear();
				return;
			}

			@this.Refresh();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			var window = Window.GetWindow(this);

			this.Refresh();

			this._window = window;

			if (window != null)
			{
				// Listening on the window rather than on this control keeps tracking the pointer
				// outside the image, so leaving a region clears its highlight.
				window.MouseMove += this.OnMouseMove;
				window.MouseUp += this.OnMouseUp;
				window.Loaded += this.OnLayoutChanged;
			}
			// Both the window's Loaded event and this control's SizeChanged rebuild the adorners
			// so they follow the image's rendered size.
			this.SizeChanged += this.OnLayoutChanged;
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (this._window != null)
			{
				this._window.MouseMove -= this.OnMouseMove;
				this._window.MouseUp -= this.OnMouseUp;
				this._window.Loaded -= this.OnLayoutChanged;
				this._window = null;
			}
			this.SizeChanged -= this.OnLayoutChanged;
		}

		private void OnLayoutChanged(object sender, EventArgs e)
		{
			this.Refresh();
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			var point = e.GetPosition(this.AdornedContainer);

			// Only DrawableRect regions take part. Each one is highlighted exactly when the point,
			// taken in AdornedContainer coordinates, lies inside its Surface.
			foreach (var drawable in this._adorners.Keys)
			{
				if (!(drawable is DrawableRect))
					continue;

				var rect = (drawable as DrawableRect).Surface;

				var isSelected = drawable.IsHighlighted;
				var isRect = rect.Contains(point);

				drawable.IsHighlighted = isRect;

				var adorner = this._adorners[drawable];

				// Entering a region raises its adorner to z-order 1 so the growing highlight draws
				// above its neighbours. Leaving drops it to 0, and regions that stay outside are
				// also reset to 0.
				if (isSelected != isRect)
				{
					adorner.SetZIndex(isRect ? 1 : 0);
					continue;
				}
				else if (!isRect)
				{
					adorner.SetZIndex(0);
				}

			}
		}

		private void OnMouseUp(object sender, MouseButtonEventArgs e)
		{
			var point = e.GetPosition(this.AdornedContainer);

			// The keys are copied first because a RegionActivated handler may change Drawables,
			// which rebuilds _adorners through Refresh during the loop.
			foreach (var drawable in new List<IDrawable>(this._adorners.Keys))
			{
				if (drawable.IsHighlighted)
				{
					if (drawable is DrawableRect)
					{
						if ((drawable as DrawableRect).Surface.Contains(point))
						{

							// The argument is the scaled RoundedDrawableRect, so handlers identify
							// the region by its Tag.
							this.RegionActivated.Raise(this, new EventArgs<IDrawable>(drawable));
						}
					}
				}
			}
		}

		private static Point GetPosition(Visual element, Visual ancestor)
		{
			var toAncestor = element.TransformToAncestor(ancestor);
			var upperLeft = new Point(0, 0);
			var loc = toAncestor.Transform(upperLeft);

			return loc;
		}

		private void Refresh()
		{
            this.Clear();

            var pos = GetPosition(this.Img, this.AdornedContainer);

            // A zero width or height means Img has not been laid out yet, so Refresh stops after
            // clearing and waits for a later layout event.
            double imgActualWidth = this.Img.ActualWidth;
            if (imgActualWidth == 0)
                return;

            double imgActualHeight = this.Img.ActualHeight;
            if (imgActualHeight == 0)
                return;

            var source = this.Source;

            if (source == null)
            {
                return;
            }

            // These give the source-to-screen ratios. For a 200×100 source the scaled size is
            // 624.8×312.4, and an Img rendered at 312.4×156.2 gives ratios of 0.5 and 0.5.
            var width = 3.124 * source.Width;
            var height = 3.124 * source.Height;

            var widthRatio = imgActualWidth / width;
            var heightRatio = imgActualHeight / height;

            if (this.Drawables == null)
            	return;

            foreach (var drawable in this.Drawables)
            {
            	if (!(drawable is DrawableRect))
            		continue;

                var rectDrawable = drawable as DrawableRect;

                // Location and Size are struct copies, so scaling them leaves the caller's Surface
                // unchanged. With ratios of 0.5, a surface at (100,50) sized 40×20 becomes (50,25)
                // plus the image's offset, sized 20×10.
                var location = rectDrawable.Surface.Location;
                var size = rectDrawable.Surface.Size;

                location.X *= widthRatio;
                location.Y *= heightRatio;

                location.Offset(pos.X, pos.Y);

                size.Width *= widthRatio;
                size.Height *= heightRatio;

                // Copying Tag is what lets RegionActivated handlers map the scaled copy back to
                // the original drawable.
                this.Add(new RoundedDrawableRect(location, size) { Tag = drawable.Tag });
            }
		}

		private void Clear()
		{
			var layer = AdornerLayer.GetAdornerLayer(this.AdornedContainer);

			foreach (var adorner in this._adorners.Values)
			{
				layer.Remove(adorner);
			}

			this._adorners.Clear();
		}

		private void Add(IDrawable drawable)
		{
			var container = this.AdornedContainer;

			var layer = AdornerLayer.GetAdornerLayer(container);
			// Each highlighter adorns AdornedContainer, the same element whose coordinates Refresh
			// and the mouse handlers use.
			var adorner = new Highlighter(container, drawable);

			layer.Add(adorner);

			this._adorners[drawable] = adorner;
		}
	}
}
