/*
 * Draws a preview bitmap for an editorial unit. A bordered white canvas holds the unit's name in
 * bold in a bottom strip, with the unit's first three generated items centered in the area above.
 * Fonts are rescaled by the screen DPI on each call.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using log4net;
using RalreLin.Common.EditorialUnits;
using RalreLin.Common.Logging;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace RalreLin.UI.Utils
{
    class PreviewImageGenerator
    {
        private const int TitleHeight = 20;
        private static readonly ILog Logger = Common.Logging.Logger.GetLoggerInstance(typeof(PreviewImageGenerator));
        private static readonly Color BackgroundColor = Color.White;
        private static readonly Color BorderColor = Color.Gray;
        private static readonly Color ForegroundColor = Color.Black;
        private static readonly Color TitleColor = Color.Gray;

        /// <summary>
        /// These serve only as templates: each preview builds scaled copies from their family, size
        /// and style and disposes those copies.
        /// </summary>
        private static readonly Font StrongFont = new Font("Segoe UI", 9, FontStyle.Bold);
        private static readonly Font DefaultFont = new Font("Calibri", 8);

        private string GetEditorialUnitPreviewText(EditorialUnit unit)
        {
            var sb = new StringBuilder();
            // Generates items 1 to 3, one per line; Trim drops the last line break and any
            // surrounding whitespace.
            for (int i = 1; i <= 3; i++)
            {
                sb.AppendLine(unit.GenerateUnit(i));
            }
            return sb.ToString().Trim();
        }

        public Bitmap CreateEditorialUnitPreview(EditorialUnit unit, int width, int height)
        {
            // At 144 DPI the factor is 96/144 ≈ 0.67, so the 9-point bold title font becomes 6
            // points and the 8-point body font about 5.3 points.
            float dpiFactor = GetDpiFactor();
            int titleHeight = TitleHeight;
            using Font strongFont = new Font(StrongFont.FontFamily, StrongFont.Size * dpiFactor, StrongFont.Style);
            using Font font = new Font(DefaultFont.FontFamily, DefaultFont.Size * dpiFactor, DefaultFont.Style);

            var bitmap = new Bitmap(width, height);
            // For a 200×100 preview, the title strip covers y 80 to 100 and the body text is
            // centered in y 0 to 80.
            var titleRect = new RectangleF(0, height - titleHeight, width, titleHeight);
            var textRect =  new RectangleF(0, 0, width, height - titleHeight);
            using var stringFormat = new StringFormat()
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            };

            // Everything but the bitmap is released when the method returns.
            using Graphics graphics = Graphics.FromImage(bitmap);
            using var borderPen = new Pen(BorderColor);
            using var titleBrush = new SolidBrush(TitleColor);
            using var textBrush = new SolidBrush(ForegroundColor);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.Clear(BackgroundColor);
            graphics.DrawRectangle(borderPen, new Rectangle(0, 0, width, height));
            graphics.DrawString(unit.Name, strongFont, titleBrush, titleRect, stringFormat);
            graphics.DrawString(GetEditorialUnitPreviewText(unit), font, textBrush, textRect, stringFormat);
            graphics.Flush();

            return bitmap;
        }

        /// <summary>
        /// Reads the horizontal DPI from a Graphics for the screen (window handle zero); at 96 DPI
        /// the factor is 1.
        /// </summary>
        private static float GetDpiFactor()
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return 96f / graphics.DpiX;
            }
        }
    }
}
