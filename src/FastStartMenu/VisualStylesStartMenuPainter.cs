using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.VisualStyles;


namespace FastStartMenu
{
  /// <summary>
  /// Painter based on visual-styles used in Windows Vista/XP
  /// </summary>
	class VisualStylesStartMenuPainter : StartMenuPainter
	{
		ImageList _helperImageList16;
		ImageList _helperImageList32;
		Graphics _graphics;
		int _headerHeight;
		Rectangle _clientRectangle;
		VisualStyleRenderer _headerRenderer;
		Rectangle _headerArea;
		Rectangle _menuArea;
		VisualStyleRenderer _menuRenderer;
		VisualStyleRenderer _bottomPanelRenderer;
		int _iconSize;
		VisualStyleRenderer _menuRightSideRenderer;
		int _bottomHeight;
		bool _extended;
		Brush _normalTextBrush;
		Brush _matchBrush;
		Brush _selectedTextBrush;
		Font _menuItemsFont;
		Brush _selectedItemBackground;

    /// <summary>
    /// Create new instance
    /// </summary>
    /// <param name="graphics">Graphics context attached to Start-Menu form</param>
    /// <param name="headerHeight">Height of start-menu header</param>
    /// <param name="bottomHeight">Height of bottom-panel</param>
    /// <param name="iconSize">Size of icon for menu items (16/32)</param>
    /// <param name="extended">Use full Vista look and feel</param>
    /// <param name="clientRectangle">Area of Start Menu form</param>
    /// <param name="imageList16">Helper image list with 16 pixel icons</param>
    /// <param name="imageList32">Helper image list with 32 pixel icons</param>
		public VisualStylesStartMenuPainter(Graphics graphics, 
																				int headerHeight, 
																				int bottomHeight, 
																				int iconSize, 
																				bool extended,
																				Rectangle clientRectangle,
																				ImageList imageList16, 
																				ImageList imageList32)
		{
			_graphics = graphics;
			_headerHeight = headerHeight;
			_bottomHeight = bottomHeight;
			_iconSize = iconSize;
			_extended = extended;
			_clientRectangle = clientRectangle;
			_helperImageList16 = imageList16;
			_helperImageList32 = imageList32;
			_headerRenderer = new VisualStyleRenderer(VisualStyleElement.StartPanel.UserPane.Normal);
			_headerArea = new Rectangle(_clientRectangle.X, _clientRectangle.Y, _clientRectangle.Width, _headerHeight);
			// Menu height is the client height minus header and bottom; 500 - 60 - 40 = 400. It
			// goes negative if header and bottom exceed the client height.
			_menuArea = new Rectangle(_clientRectangle.X, _clientRectangle.Y + _headerHeight, _clientRectangle.Width, _clientRectangle.Height - _headerHeight - _bottomHeight);
			_menuRenderer = new VisualStyleRenderer(VisualStyleElement.StartPanel.ProgList.Normal);
			Color matchColor = _menuRenderer.GetColor(ColorProperty.FillColorHint);
			HLSRGB colorConvertor = new HLSRGB(matchColor);
			// Shifts the match colour away from the list's fill hint, darkening light themes and
			// lightening dark ones by 30%, so highlights stay visible.
			if (colorConvertor.Luminance > 0.5)
				colorConvertor.DarkenColor(0.30f);
			else
				colorConvertor.LightenColor(0.30f);
			matchColor = colorConvertor.Color;
			_normalTextBrush = new SolidBrush(_menuRenderer.GetColor(ColorProperty.TextColor));
			_matchBrush = new SolidBrush(matchColor);
			_selectedTextBrush = new SolidBrush(SystemColors.HighlightText);
			// Pixel-sized font: 14 px for icons of 32 or more, otherwise 10 px.
			_menuItemsFont = new Font("Tahoma", iconSize >= 32 ? 14 : 10, GraphicsUnit.Pixel);
			_selectedItemBackground = new SolidBrush(Color.FromKnownColor(KnownColor.MenuHighlight));
			_bottomPanelRenderer = new VisualStyleRenderer(VisualStyleElement.StartPanel.LogOff.Normal);
			_menuRightSideRenderer = new VisualStyleRenderer(VisualStyleElement.StartPanel.PlaceList.Normal);
		}

		#region StartMenuPainter Members

    /// <summary>
    /// Dispose resources
    /// </summary>
		public override void Dispose()
		{
			// Only the brushes and the font created in the constructor are released; the graphics
			// and image lists come from the caller.
			_normalTextBrush.Dispose();
			_matchBrush.Dispose();
			_selectedTextBrush.Dispose();
			_menuItemsFont.Dispose();
			_selectedItemBackground.Dispose();
		}

    /// <summary>
    /// Draw header for Start Menu
    /// </summary>
    /// <param name="headerIcon">Icon specific for the user</param>
    /// <param name="headerText">Name of user</param>
    /// <param name="hintText">Hint for next step</param>
		public override void DrawHeader(Icon headerIcon, string headerText, string hintText)
		{
			_headerRenderer.DrawBackground(_graphics, _headerArea);
			_helperImageList32.Images.Clear();
			_helperImageList32.Images.Add(headerIcon);
			_headerRenderer.DrawImage(_graphics, new Rectangle(_clientRectangle.X + 9, _clientRectangle.Y + 9, 32, 32), _helperImageList32, 0);
			using (Brush brush = new SolidBrush(_headerRenderer.GetColor(ColorProperty.TextColor)))
			{
				using (Font font = new Font("Times New Roman", 12.0f))
					_graphics.DrawString(headerText, font, brush, new PointF(_clientRectangle.X + 45, _clientRectangle.Y + 9));
				using (Font font = new Font("Tahoma", 8.0f))
					_graphics.DrawString(hintText, font, brush, new PointF(_clientRectangle.X + 45 + 2, _clientRectangle.Y + 9 + 18 /*12 + 6*/));
			}
		}

    /// <summary>
    /// Draw background of search results
    /// </summary>
		public override void DrawMenuBackground()
		{
			// The left list column is a fixed 300 px; the details panel at X + 305/310 falls in
			// the right column.
			Rectangle leftMenuArea = new Rectangle(_menuArea.X, _menuArea.Y, 300, _menuArea.Height);
			Rectangle rightMenuArea = new Rectangle(_menuArea.X + 300, _menuArea.Y, _menuArea.Width - 300, _menuArea.Height);
			_menuRenderer.DrawBackground(_graphics, leftMenuArea);
			_menuRightSideRenderer.DrawBackground(_graphics, rightMenuArea);
		}

    /// <summary>
    /// Draw background of bottom panel
    /// </summary>
		public override void DrawBottomPanelBackground()
		{
			_bottomPanelRenderer.DrawBackground(_graphics, new Rectangle(_clientRectangle.X, _clientRectangle.Y + _clientRectangle.Height - _bottomHeight, _clientRectangle.Width, _bottomHeight));
		}

    /// <summary>
    /// Draw one menu item
    /// </summary>
    /// <param name="itemIcon">Icon of item</param>
    /// <param name="itemText">Textual descriprion of item</param>
    /// <param name="location">Location of item</param>
    /// <param name="highlite">Range of text to highlight</param>
    /// <param name="selected">Item is currently selected</param>
		public override void DrawMenuItem(Icon itemIcon, string itemText, Rectangle location, CharacterRange[] highlite, bool selected)
		{
			// Item locations arrive relative to the client area; Rectangle is a struct, so the
			// caller's value is not shifted.
			location.Offset(_clientRectangle.X, _clientRectangle.Y);
			// Any size other than 32 uses the 16 px list, while the draw rectangle still uses
			// _iconSize.
			ImageList imageList = _iconSize == 32 ? _helperImageList32 : _helperImageList16;
			using (StringFormat stringFormat = new StringFormat())
			{
				stringFormat.LineAlignment = StringAlignment.Center;
				if (selected)
					_graphics.FillRectangle(_selectedItemBackground, location);
				if (itemIcon != null)
				{
					// The image list serves as a one-slot scratch list; clearing it keeps the
					// current icon at index 0, which DrawImage reads.
					imageList.Images.Clear();
					imageList.Images.Add(itemIcon);
					// Centers the icon vertically; a 40 px row with a 32 px icon gives Y + 4.
					_menuRenderer.DrawImage(_graphics, new Rectangle(location.X+2, location.Y + (location.Height-_iconSize)/2, _iconSize, _iconSize), imageList, 0);
				}
				RectangleF textDrawArea = new RectangleF(location.X + 5 + _iconSize, location.Y, location.Width - 5 - _iconSize, location.Height);
				if (highlite != null)
				{
					// The highlight regions use the same font, rectangle and format as the
					// DrawString call below, so they line up with the glyphs. They are filled
					// first so the text is painted over them. GDI+ accepts at most 32 ranges here.
					stringFormat.SetMeasurableCharacterRanges(highlite);
					Region[] regions = _graphics.MeasureCharacterRanges(itemText, _menuItemsFont, textDrawArea, stringFormat);
					foreach (Region region in regions)
						using (region)
							_graphics.FillRegion(_matchBrush, region);
				}
				_graphics.DrawString(itemText, _menuItemsFont, selected ? _selectedTextBrush : _normalTextBrush, textDrawArea, stringFormat);
			}
		}

    /// <summary>
    /// Update region of start menu
    /// </summary>
    /// <param name="toUpdate">Start menu form</param>
		public override void UpdateRegion(Form toUpdate)
		{
			// The window shape is the bottom panel alone, plus the header and list shapes in
			// extended mode. The right side of the menu is not added.
			Region footerRegion = _bottomPanelRenderer.GetBackgroundRegion(_graphics, new Rectangle(_clientRectangle.X, _clientRectangle.Y + _clientRectangle.Height - _bottomHeight, _clientRectangle.Width, _bottomHeight));
			if (_extended)
			{
				using (Region headerRegion = _headerRenderer.GetBackgroundRegion(_graphics, _headerArea))
					footerRegion.Union(headerRegion);
				using (Region menuRegion = _menuRenderer.GetBackgroundRegion(_graphics, _menuArea))
					footerRegion.Union(menuRegion);
			}
			toUpdate.Region = footerRegion;
		}
#endregion

    /// <summary>
    /// Height of bottom-panel
    /// </summary>
		public override int GetBottomPanelHeight()
		{
			return _bottomPanelRenderer.GetPartSize(_graphics, ThemeSizeType.True).Height;
		}

    /// <summary>
    /// Draw app's details panel
    /// </summary>
    /// <param name="title">Title (app name)</param>
    /// <param name="details">List of details</param>
    /// <param name="bullet">Icon to use as bullet</param>
		public override void DrawDetailsPanel(string title, string[] details, Image bullet)
		{
			// Details are stacked upward from 5 px above the menu bottom, so the last entry sits
			// lowest, and the title goes on top after a 3 px gap. Empty strings are skipped. The
			// widths, the +1 spacing and the 3 px gap must match GetDetailsHeight, or the reserved
			// height and the drawn height will differ.
			int currentHeight = _menuArea.Bottom - 5;
			for (int detailsPos = details.Length - 1; detailsPos >= 0; detailsPos--)
			{
				if (details[detailsPos].Length > 0)
				{
					SizeF detailsStringSize = _graphics.MeasureString(details[detailsPos], _menuItemsFont, _clientRectangle.Width - 315);
					// Each line takes its measured height plus 1, truncated to int; 15.6 px
					// becomes (int)16.6 = 16.
					currentHeight -= (int)(detailsStringSize.Height + 1);
					_graphics.DrawString(details[detailsPos], _menuItemsFont, _normalTextBrush, new RectangleF(_clientRectangle.X + 310, currentHeight, _clientRectangle.Width - 315, detailsStringSize.Height + 1));
					if (bullet != null)
						_graphics.DrawImage(bullet, new Rectangle(_clientRectangle.X + 305, currentHeight + 5, 5, 5),new Rectangle(0,0,5,5),GraphicsUnit.Pixel);
				}
			}
			currentHeight -= 3;
			SizeF titleSize = _graphics.MeasureString(title, _menuItemsFont, _clientRectangle.Width - 310);
			currentHeight -= (int)(titleSize.Height + 1);
			_graphics.DrawString(title, _menuItemsFont, _normalTextBrush, new RectangleF(_clientRectangle.X + 305, currentHeight, _clientRectangle.Width - 310, titleSize.Height + 1));
		}

    /// <summary>
    /// Height of details-panel
    /// </summary>
    /// <param name="title">Title (app name)</param>
    /// <param name="details">List of details</param>
    /// <param name="bullet">Icon to use as bullet</param>
		public override int GetDetailsHeight(string title, string[] details, Image bullet)
		{
			int detailsHeight = 0;
			// This mirrors the measuring in DrawDetailsPanel step for step; any change to widths
			// or spacing must be made in both places.
			for (int detailsPos = details.Length - 1; detailsPos >= 0; detailsPos--)
			{
				if (details[detailsPos].Length > 0)
				{
					SizeF detailsStringSize = _graphics.MeasureString(details[detailsPos], _menuItemsFont, _clientRectangle.Width - 315);
					detailsHeight += (int)(detailsStringSize.Height + 1);
				}
			}
			detailsHeight += 3;
			SizeF titleSize = _graphics.MeasureString(title, _menuItemsFont, _clientRectangle.Width - 310);
			detailsHeight += (int)(titleSize.Height + 1);
			return detailsHeight;
		}
	}
}
