/*
 * Checks that RoundRect draws at the rectangle's own position: the bounds equal the rectangle at
 * 10,20 sized 100 by 50, and the path starts and ends at (10, 30).
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class RoundRectangleTests
    {
        [Fact]
        public void RoundRectOutlinesARectangleAwayFromTheOrigin()
        {
            using (GraphicsPath path = MonoFlat.RoundRectangle.RoundRect(new Rectangle(10, 20, 100, 50), 10))
            {
                Assert.Equal(new RectangleF(10, 20, 100, 50), path.GetBounds());
                Assert.Equal(new PointF(10, 30), path.PathPoints[0]);
                Assert.Equal(new PointF(10, 30), path.PathPoints[path.PointCount - 1]);
            }
        }
    }
}
