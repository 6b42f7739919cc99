// Small replacement for the SpreadsheetLight library, written from its callers; the .xlsx work goes through DocumentFormat.OpenXml.
using DocumentFormat.OpenXml.Spreadsheet;

namespace SpreadsheetLight
{
    /// <summary>A cell style: a pattern fill and four border edges.</summary>
    public class SLStyle
    {
        public SLFill Fill { get; } = new SLFill();
        public SLBorder Border { get; } = new SLBorder();

        // A snapshot of the current settings, so later changes to this object do not alter cells already styled.
        internal StyleKey ToKey()
        {
            return new StyleKey(Fill.Pattern, Fill.Foreground, Fill.Background,
                Border.LeftBorder.BorderStyle, Border.RightBorder.BorderStyle,
                Border.TopBorder.BorderStyle, Border.BottomBorder.BorderStyle);
        }
    }

    public class SLFill
    {
        internal PatternValues Pattern = PatternValues.None;
        internal string Foreground, Background;

        public void SetPattern(PatternValues pattern, System.Drawing.Color foreground, System.Drawing.Color background)
        {
            Pattern = pattern;
            Foreground = Argb(foreground);
            Background = Argb(background);
        }

        private static string Argb(System.Drawing.Color c)
        {
            return "FF" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }
    }

    public class SLBorder
    {
        public SLBorderEdge LeftBorder { get; } = new SLBorderEdge();
        public SLBorderEdge RightBorder { get; } = new SLBorderEdge();
        public SLBorderEdge TopBorder { get; } = new SLBorderEdge();
        public SLBorderEdge BottomBorder { get; } = new SLBorderEdge();
    }

    public class SLBorderEdge
    {
        public BorderStyleValues BorderStyle { get; set; } = BorderStyleValues.None;
    }

    /// <summary>Largest used row and column of a worksheet (0 when it is empty).</summary>
    public class SLWorksheetStatistics
    {
        /// <summary>
        /// This stub carries only the end indices; SpreadsheetLight's statistics also give start
        /// indices and row and column counts.
        /// </summary>
        internal SLWorksheetStatistics(int endRow, int endColumn)
        {
            EndRowIndex = endRow;
            EndColumnIndex = endColumn;
        }

        public int EndRowIndex { get; }
        public int EndColumnIndex { get; }
    }

    internal sealed class StyleKey
    {
        internal readonly PatternValues Pattern;
        internal readonly string Foreground, Background;
        internal readonly BorderStyleValues Left, Right, Top, Bottom;

        internal StyleKey(PatternValues pattern, string fg, string bg,
            BorderStyleValues left, BorderStyleValues right, BorderStyleValues top, BorderStyleValues bottom)
        {
            Pattern = pattern; Foreground = fg; Background = bg;
            Left = left; Right = right; Top = top; Bottom = bottom;
        }

        internal bool HasFill { get { return Pattern != PatternValues.None; } }
        internal string FillId { get { return Pattern + "|" + Foreground + "|" + Background; } }
        internal bool HasBorder
        {
            get
            {
                return Left != BorderStyleValues.None || Right != BorderStyleValues.None
                    || Top != BorderStyleValues.None || Bottom != BorderStyleValues.None;
            }
        }
        internal string BorderId { get { return Left + "|" + Right + "|" + Top + "|" + Bottom; } }
        internal string Id { get { return (HasFill ? FillId : "") + "#" + (HasBorder ? BorderId : ""); } }
    }
}
