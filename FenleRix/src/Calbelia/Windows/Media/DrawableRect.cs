/*
 * Rectangular regions that draw a magnified view of the element they adorn. The fill is a
 * VisualBrush of that element with Surface as its absolute Viewbox, stretched uniformly, so the
 * rectangle shows the element's own content from that area. RoundedDrawableRect sets both corner
 * radii to 5 in each of its constructors.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Calbelia.Windows.Media
{
    /// <summary>
    /// Each constructor mirrors a Rect constructor and passes the resulting Rect as the region's
    /// Surface.
    /// </summary>
    public class DrawableRect : Region<Rect>
    {
        public DrawableRect(Size size)
            : base(new Rect(size))
        {
        }

        public DrawableRect(Point point1, Point point2)
            : base(new Rect(point1, point2))
        {
        }

        public DrawableRect(Point location, Size size)
            : base(new Rect(location, size))
        {

        }

        public DrawableRect(Point point, Vector vector)
            : base(new Rect(point, vector))
        {
        }

        public DrawableRect(double x, double y, double width, double height)
            : base(new Rect(x, y, width, height))
        {
        }

        public override void OnRender(UIElement adornedElement, DrawingContext drawingContext)
        {
            var brush = new VisualBrush(adornedElement)
            {
                AlignmentX = AlignmentX.Center,
                AlignmentY = AlignmentY.Center,
            	TileMode = TileMode.None,
                Viewbox = this.Surface,
                ViewboxUnits = BrushMappingMode.Absolute,
                Stretch = Stretch.Uniform
            };

			// While highlighted, the drawn rectangle animates over 200 ms from Surface to a
			// rectangle twice its size around the same centre, then holds there. For example, a
			// surface at (100,100) sized 40×20 targets (80,90) sized 80×40.
			if (this.IsHighlighted)
			{
				var halfWidth = this.Surface.Size.Width / 2;
				var halfHeight = this.Surface.Size.Height / 2;

				var targetRect = new Rect(this.Surface.Size);
				// Scale changes only the size here, because the location is (0,0) and is
				// overwritten on the next line.
				targetRect.Scale(2, 2);
				targetRect.Location = this.Surface.Location - new Vector(halfWidth, halfHeight);

				var animation = new RectAnimation(targetRect, new Duration(TimeSpan.FromMilliseconds(200)), FillBehavior.HoldEnd);

				// The clock drives the rectangle argument, so Surface serves only as the
				// animation's starting value.
				drawingContext.DrawRoundedRectangle(brush, this.GetRenderPen(), this.Surface, animation.CreateClock(), this.RadiusX, null, this.RadiusY, null);
			}
			else
			{
				drawingContext.DrawRoundedRectangle(brush, this.GetRenderPen(), this.Surface, this.RadiusX, this.RadiusY);
			}
        }

        public double RadiusX
        {
            get;
            set;
        }

        public double RadiusY
        {
            get;
            set;
        }
    }

    public class RoundedDrawableRect : DrawableRect
    {
        public RoundedDrawableRect(Size size)
            :base(size)
        {
            this.Init();
        }

		public RoundedDrawableRect(Point point1, Point point2)
            :base(point1, point2)
        {
            this.Init();
        }

        public RoundedDrawableRect(Point location, Size size)
            :base(location, size)
        {
            this.Init();
        }

        public RoundedDrawableRect(Point point, Vector vector)
            :base(point, vector)
        {
            this.Init();
        }

        public RoundedDrawableRect(double x, double y, double width, double height)
            :base(x, y, width, height)
        {
            this.Init();
        }

        private void Init()
        {
            this.RadiusX = 5;
            this.RadiusY = 5;
        }
    }
}
