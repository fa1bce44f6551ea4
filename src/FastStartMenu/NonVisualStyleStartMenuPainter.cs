/*
 * Paints the start menu window with flat system colours and drawn 3D edges, for use when visual
 * styles are not used. The constructor fixes the layout once: a header band headerHeight tall at
 * the top, a bottom panel bottomHeight tall, and the menu area in between, split into a 300-pixel
 * left column and a right column. It also creates every brush, pen and font, which Dispose
 * releases. Menu items are drawn at positions relative to the client rectangle, with search
 * matches highlighted under the text. Details are stacked upward from the bottom of the right
 * column, and GetDetailsHeight measures them the same way.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace FastStartMenu
{
    class NonVisualStyleStartMenuPainter : StartMenuPainter
    {
        private Graphics _graphics;
        private int _headerHeight, _bottomHeight;
        /// <summary>
        /// Every drawing position is offset by this rectangle's X and Y, so callers may pass a
        /// client area that does not start at the origin.
        /// </summary>
        private Rectangle _clientRectangle;

        private Rectangle _headerArea;
        private Rectangle _menuArea;
        private int _iconSize;

        private Brush _normalTextBrush;
        private Brush _matchBrush;
        private Brush _selectedTextBrush;
        private Font _menuItemsFont;
        private Brush _selectedItemBackground;

        private Font _headerFont;
        private Brush _menuBackgroundBrush;
        private Brush _bottomBackgroundBrush;
        private Brush _headerBackgroundBrush;
        private Brush _headerTextBrush;
        private Pen _borderLightPen;
        private Pen _borderShadowPen;

        public NonVisualStyleStartMenuPainter(Graphics graphics,
            int headerHeight, int bottomHeight, int iconSize, bool extended, Rectangle clientRectangle,
            ImageList imageList16,
            ImageList imageList32)
        {
            _graphics = graphics;
            _headerHeight = headerHeight;
            _bottomHeight = bottomHeight;
            _iconSize = iconSize;
            _clientRectangle = clientRectangle;

            _headerArea = new Rectangle(_clientRectangle.X, _clientRectangle.Y, _clientRectangle.Width, _headerHeight);
            // Menu height is what remains after the header and bottom panel. For example, with
            // client height 500, header 50 and bottom 40, the menu area spans Y+50 to Y+460.
            _menuArea = new Rectangle(_clientRectangle.X, _clientRectangle.Y + _headerHeight,
                _clientRectangle.Width, _clientRectangle.Height - _headerHeight - _bottomHeight);


            Color matchColor = SystemColors.Highlight;
            // The match colour is the Highlight colour passed through HLSRGB: DarkenColor(0.3)
            // when its Luminance is above 0.5, LightenColor(0.3) otherwise, so it differs from the
            // selected-item background.
            HLSRGB hls = new HLSRGB(matchColor);
            if (hls.Luminance > 0.5)
                hls.DarkenColor(0.3f);
            else
                hls.LightenColor(0.3f);
            matchColor = hls.Color;

            _normalTextBrush = new SolidBrush(SystemColors.MenuText);
            _matchBrush = new SolidBrush(matchColor);
            _selectedTextBrush = new SolidBrush(SystemColors.HighlightText);
            // Pixel-sized font: 14 px for icons of 32 or more, 10 px otherwise.
            _menuItemsFont = new Font("Tahoma", iconSize >= 32 ? 14 : 10, GraphicsUnit.Pixel);

            _selectedItemBackground = new SolidBrush(SystemColors.MenuHighlight);

            _headerFont = new Font("Tahoma", 14, FontStyle.Bold, GraphicsUnit.Pixel);
            _headerBackgroundBrush = new SolidBrush(SystemColors.Menu);
            _menuBackgroundBrush = new SolidBrush(SystemColors.Menu);
            _bottomBackgroundBrush = new SolidBrush(SystemColors.Menu);
            _headerTextBrush = new SolidBrush(SystemColors.MenuText);
            _borderLightPen = new Pen(SystemColors.ControlLightLight);
            _borderShadowPen = new Pen(SystemColors.ControlDarkDark);
        }

        /// <summary>
        /// Frees only the GDI objects the constructor created; the Graphics passed in is not
        /// disposed here.
        /// </summary>
        public override void Dispose()
        {
            _normalTextBrush.Dispose();
            _matchBrush.Dispose();
            _selectedTextBrush.Dispose();
            _menuItemsFont.Dispose();
            _selectedItemBackground.Dispose();
            _headerFont.Dispose();
            _headerBackgroundBrush.Dispose();
            _headerTextBrush.Dispose();
            _menuBackgroundBrush.Dispose();
            _bottomBackgroundBrush.Dispose();
            _borderShadowPen.Dispose();
            _borderLightPen.Dispose();
        }
        public override void DrawHeader(Icon headerIcon, string headerText, string hintText)
        {
            _graphics.FillRectangle(_headerBackgroundBrush, _headerArea);
            Draw3DRect(_headerArea);
            _graphics.DrawIcon(headerIcon, new Rectangle(_clientRectangle.X + 9, _clientRectangle.Y + 9, 32, 32));

            using (Font nameFont = new Font("Times New Roman", 12))
            {
                _graphics.DrawString(headerText, nameFont, _headerTextBrush, new PointF(_clientRectangle.X + 45, _clientRectangle.Y + 9));
            }

            using (Font hintFont = new Font("Tahoma", 8))
            {
                _graphics.DrawString(hintText, hintFont, _headerTextBrush, new PointF(_clientRectangle.X + 45 + 2, _clientRectangle.Y + 9 + 18));
            }
        }

        /// <summary>
        /// Light lines on the top and left edges and shadow lines on the bottom and right give a
        /// raised look. Each line stops one pixel short of the corners. For a rectangle at (0,0)
        /// sized 100×50, the top line runs from (1,0) to (99,0) and the bottom line lies at y 49.
        /// </summary>
        private void Draw3DRect(Rectangle rect)
        {
            _graphics.DrawLine(_borderLightPen, rect.Left + 1, rect.Top, rect.Right - 1, rect.Top);
            _graphics.DrawLine(_borderLightPen, rect.Left, rect.Top + 1, rect.Left, rect.Bottom - 1);
            _graphics.DrawLine(_borderShadowPen, rect.Left + 1, rect.Bottom - 1, rect.Right - 1, rect.Bottom - 1);
            _graphics.DrawLine(_borderShadowPen, rect.Right - 1, rect.Top + 1, rect.Right - 1, rect.Bottom - 1);
        }

        public override void DrawMenuBackground()
        {
            // The 300-pixel split sets the left column; the right column's X offsets of 305 and
            // 310 in the details methods sit just inside it.
            Rectangle leftMenuArea = new Rectangle(_menuArea.X, _menuArea.Y, 300, _menuArea.Height);
            Rectangle rightMenuArea = new Rectangle(_menuArea.X + 300, _menuArea.Y, _menuArea.Width - 300, _menuArea.Height);

            _graphics.FillRectangle(_menuBackgroundBrush, _menuArea);
            Draw3DRect(leftMenuArea);
            Draw3DRect(rightMenuArea);
        }

        public override void DrawBottomPanelBackground()
        {
            Rectangle bottomArea = new Rectangle(_clientRectangle.X, _clientRectangle.Y
                + _clientRectangle.Height - _bottomHeight, _clientRectangle.Width, _bottomHeight);
            _graphics.FillRectangle(_bottomBackgroundBrush, bottomArea);
            Draw3DRect(bottomArea);
        }

        /// <summary>
        /// location is relative to the client rectangle and is offset here; it is a copy, so the
        /// caller's value does not change.
        /// </summary>
        public override void DrawMenuItem(Icon itemIcon, string itemText, Rectangle location, CharacterRange[] highlite, bool selected)
        {
            location.Offset(_clientRectangle.X, _clientRectangle.Y);
            using (StringFormat sf = new StringFormat())
            {
                sf.LineAlignment = StringAlignment.Center;

                if (selected)
                    _graphics.FillRectangle(_selectedItemBackground, location);

                if (itemIcon != null)
                    _graphics.DrawIcon(itemIcon, 
                        new Rectangle(location.X + 2,
                        location.Y + (location.Height - _iconSize) / 2, _iconSize, _iconSize));

                RectangleF bounds = new RectangleF(location.X + 5 + _iconSize, location.Y,
                    location.Width - 5 - _iconSize, location.Height);

                if (highlite != null)
                {
                    // GDI+ accepts at most 32 ranges here. The ranges are measured with the same
                    // font, bounds and format that DrawString uses below, so each region falls
                    // under its matching characters.
                    sf.SetMeasurableCharacterRanges(highlite);
                    Region[] regions = _graphics.MeasureCharacterRanges(itemText, _menuItemsFont, bounds, sf);
                    foreach (Region r in regions)
                    {
                        // Each region is filled before the text is drawn, so the text stays on
                        // top, and is disposed straight after.
                        using (r)
                            _graphics.FillRegion(_matchBrush, r);
                    }
                }
                
                _graphics.DrawString(itemText, _menuItemsFont, selected 
                    ? _selectedTextBrush : _normalTextBrush, bounds, sf);

            }
        }
        public override void UpdateRegion(Form toUpdate)
        {
            // Gives the window a plain rectangular shape matching the client rectangle.
            toUpdate.Region = new Region(_clientRectangle);
        }
        public override int GetBottomPanelHeight()
        {
            return _bottomHeight;
        }

        /// <summary>
        /// Draws bottom-up from 5 px above the menu area's bottom, iterating details in reverse so
        /// the last entry is lowest. Empty strings are skipped and take no space. Each entry wraps
        /// to the right column's width and moves y up by its truncated height plus 1. The optional
        /// bullet draws the top-left 5×5 pixels of the image, 5 px below the entry's top. A 3-pixel
        /// gap separates the entries from the title drawn above them.
        /// </summary>
        public override void DrawDetailsPanel(string title, string[] details, Image bullet)
        {
            int y = _menuArea.Bottom - 5;
            for (int index = details.Length - 1; index >= 0; index--)
            {
                string item = details[index];
                if (item.Length > 0)
                {
                    SizeF itemSize = _graphics.MeasureString(item, _menuItemsFont, _clientRectangle.Width - 310 - 5);
                    y -= (int)(itemSize.Height + 1);
                    _graphics.DrawString(item, _menuItemsFont, _normalTextBrush,
                        new RectangleF(_clientRectangle.X + 310, y, _clientRectangle.Width - 315, itemSize.Height + 1));
                    if (bullet != null)
                        _graphics.DrawImage(bullet, new Rectangle(_clientRectangle.X + 305, y + 5, 5, 5),
                            new Rectangle(0, 0, 5, 5), GraphicsUnit.Pixel);
                }
            }
            y -= 3;

            SizeF titleSize = _graphics.MeasureString(title, _menuItemsFont, _clientRectangle.Width - 310);
            y -= (int)(titleSize.Height + 1);
            _graphics.DrawString(title, _menuItemsFont, _normalTextBrush,
                new RectangleF(_clientRectangle.X + 305, y,
                _clientRectangle.Width - 305 - 5, titleSize.Height + 1));
        }
        /// <summary>
        /// Repeats DrawDetailsPanel's measurements and truncation step by step, so the result
        /// equals the height that method uses. For example, two items measuring 13.4 px each give
        /// (int)14.4 = 14 each, so 28; plus the 3 px gap and 14 for a title of the same height, 45
        /// in total.
        /// </summary>
        public override int GetDetailsHeight(string title, string[] details, Image bullet)
        {
            int height = 0;
            for (int index = details.Length - 1; index >= 0; index--)
            {
                string item = details[index];
                if (item.Length > 0)
                {
                    SizeF itemSize = _graphics.MeasureString(item, _menuItemsFont, _clientRectangle.Width - 310 - 5);
                    height += (int)(itemSize.Height + 1);
                }
            }
            height += 3;

            SizeF titleSize = _graphics.MeasureString(title, _menuItemsFont, _clientRectangle.Width - 310);
            height += (int)(titleSize.Height + 1);
            return height;
        }
    }

}
