/*
 * Builds a GraphicsPath that outlines a rectangle with rounded corners, for callers to fill or
 * draw.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace MonoFlat
{
    sealed class RoundRectangle
    {
        public static GraphicsPath RoundRect(Rectangle Rectangle, int Curve)
        {
            GraphicsPath GraphPath = new GraphicsPath();
            // Each corner arc is drawn inside a square whose side is twice Curve, so Curve 5 gives
            // 10 by 10 squares.
            int EndArc = Curve * 2;

            // Arcs go clockwise from top-left; GDI+ joins consecutive arcs in one figure with
            // straight lines, which form the top, right and bottom edges.
            GraphPath.AddArc(new Rectangle(Rectangle.X, Rectangle.Y, EndArc, EndArc), -180, 90);
            GraphPath.AddArc(new Rectangle(Rectangle.Width - EndArc + Rectangle.X, Rectangle.Y, EndArc, EndArc), -90, 90);
            GraphPath.AddArc(new Rectangle(Rectangle.Width - EndArc + Rectangle.X, Rectangle.Height - EndArc + Rectangle.Y, EndArc, EndArc), 0, 90);
            GraphPath.AddArc(new Rectangle(Rectangle.X, Rectangle.Height - EndArc + Rectangle.Y, EndArc, EndArc), 90, 90);
            // Adds the left edge, ending at the point where the first arc began.
            GraphPath.AddLine(new Point(Rectangle.X, Rectangle.Height - EndArc + Rectangle.Y), new Point(Rectangle.X, Curve + Rectangle.Y));
            return GraphPath;
        }
    }
}
