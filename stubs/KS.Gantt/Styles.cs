// Stand-in for the KS.Gantt control library (the Gantt diagram and its table), which no registry
// serves. Not the real library: the styles that HdrGanttPlugin sets and draws with.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace KS.Gantt
{
    public enum Granularities { Day }

    /// <summary>Fills an area: one colour, a gloss gradient to it, or a hatch of it.</summary>
    public class BackgroundStyle
    {
        public Color Color { get; set; } = Color.White;
        public bool GlossGradient { get; set; }
        public bool Hatch { get; set; }

        private Brush CreateBrush(Rectangle ABounds)
        {
            if (Hatch)
                return new HatchBrush(HatchStyle.BackwardDiagonal, Color, Color.Transparent);
            if (GlossGradient && (ABounds.Width > 0) && (ABounds.Height > 0))
                return new LinearGradientBrush(ABounds, Color.White, Color, LinearGradientMode.Vertical);
            return new SolidBrush(Color);
        }

        public void FillRectangle(Graphics AGraphics, Rectangle ARect)
        {
            using (Brush aBrush = CreateBrush(ARect))
                AGraphics.FillRectangle(aBrush, ARect);
        }

        public void FillPolygon(Graphics AGraphics, Point[] APoints, Rectangle ABounds)
        {
            using (Brush aBrush = CreateBrush(ABounds))
                AGraphics.FillPolygon(aBrush, APoints);
        }
    }

    public class GlossyBackgroundStyle : BackgroundStyle
    {
    }

    public class ForegroundStyle
    {
        public Color Color { get; set; } = Color.Black;
    }

    public class LineStyle
    {
        public Color Color { get; set; } = Color.Gray;
        public float LineWidth { get; set; } = 1F;

        public void DrawLine(Graphics AGraphics, Point AFrom, Point ATo)
        {
            using (Pen aPen = new Pen(Color, LineWidth))
                AGraphics.DrawLine(aPen, AFrom, ATo);
        }
    }

    /// <summary>How a bar is drawn: its fill, its border and its main (done part) colour.</summary>
    public class BarFormatStyle
    {
        public BackgroundStyle BackgroundStyle { get; set; } = new BackgroundStyle { Color = Color.LightSteelBlue };
        public LineStyle BorderStyle { get; set; } = new LineStyle { Color = Color.Navy };
        public ForegroundStyle ForegroundStyle { get; set; } = new ForegroundStyle { Color = Color.Blue };
    }

    /// <summary>The look of one header band; the stand-in draws its bands in its own plain way.</summary>
    public class HeaderFormatStyle
    {
    }
}
