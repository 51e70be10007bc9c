/*
 * Base for highlightable drawing regions. It keeps a Surface of any type, set once in the
 * constructor, plus a free-form Tag and a highlight flag, and leaves drawing to subclasses.
 */
using System.Windows;
using System.Windows.Media;

namespace Calbelia.Windows.Media
{
    using Calbelia.Windows.Documents;
    public abstract class Region<TSurface> : IDrawable, IHighlightable
    {
        public abstract void OnRender(UIElement adornedElement, DrawingContext drawingContext);

        private readonly Pen DefaultRenderPen = new Pen(new SolidColorBrush(Colors.Green), 1.5);

        protected Region(TSurface surface)
        {
            this.Surface = surface;
        }

        public object Tag
        {
            get;
            set;
        }

        public TSurface Surface
        {
            get;
            private set;
        }

    	public bool IsHighlighted
    	{
    		get;
    		set;
    	}

        public Pen RenderPen
        {
            get;
            set;
        }

        /// <summary>
        /// Renderers use this pen, which falls back to a green pen 1.5 wide when RenderPen is null.
        /// </summary>
        protected Pen GetRenderPen()
        {
            return this.RenderPen ?? this.DefaultRenderPen;
        }
    }
}
