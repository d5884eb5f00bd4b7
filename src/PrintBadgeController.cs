/*
 * Prints one badge per data row in a grid of BadgeCountX by BadgeCountY per page, as set on the
 * card's base control. Every designer size and position is scaled by one factor into page
 * coordinates. Start shows a preview dialog or prints directly; each run resets the row cursor in
 * BeginPrint, then each PrintPage call draws as many rows as fit and asks for another page while
 * rows remain. Each badge draws the front panel's labels, taking text from the row's fields where
 * a data source is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;
using BLM;
using Common;
using DesignerControls;

namespace CardProduction
{
	/// <summary>
	/// Field values of one record keyed by column name; label data sources look values up here.
	/// </summary>
	class RowData
	{
		public Dictionary<string, object> Fields;
	}

	class PrintBadgeController
	{
		PrintDocument pd;

		PrinterSettings printerSettings;

		RowData[] rows;
		int copies;
		BLM.Card project;
		CardControl frontPanel;

		int currentRowIndex;
		bool isPrintPreview;

		SizeF badgeSize;
		PointF badgePageOrigin;
		SizeF badgeBetweenMargin;
		int badgeCountX;
		int badgeCountY;

		/// <summary>
		/// Applied to every designer size and position: a width of 100 becomes 39.37.
		/// </summary>
		const float DESIGNER_UNIT_TO_PRINT_UNIT = 0.39370078f;

		public bool IsPrintFast { get; set; }
		public bool IsExternalProject { get; set; }
		public string OverwriteProject { get; set; }
		public PrinterSettings OverwritePrinter { get; set; }
		public string ExternalProjectFilePath { get; set; }
		public Plugins.Common.ISmartCardPlugin[] Plugins { get; set; }
		public Plugins.Common.IPrintReport Report { get; set; }
		public bool ProjectChanged { get; set; }
		public string OriginalProject { get; set; }

		public PrintBadgeController(PrinterSettings printerSettings, RowData[] rows, int copies, BLM.Card project, bool isPrintPreview)
		{
			this.project = project;
			// The base control carries the layout properties read below.
			this.frontPanel = this.project.FrontPanel.GetControl(CardControlType.Base);
			this.printerSettings = printerSettings;
			this.pd = new PrintDocument()
			{
				PrinterSettings = this.printerSettings
			};
			this.rows = rows;
			this.copies = copies;
			this.isPrintPreview = isPrintPreview;

			pd.BeginPrint += new PrintEventHandler(pd_BeginPrint);
			pd.EndPrint += new PrintEventHandler(pd_EndPrint);
			pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);

			badgeSize = DesignerUnitToPrintUnit(frontPanel.Size);
			badgePageOrigin = DesignerUnitToPoint((PointF)frontPanel.GetProperty("BadgePageOrigin"));
			badgeBetweenMargin = DesignerUnitToPrintUnit((SizeF)frontPanel.GetProperty("BadgeBetweenMargin"));
			badgeCountX = (int)frontPanel.GetProperty("BadgeCountX");
			badgeCountY = (int)frontPanel.GetProperty("BadgeCountY");
		}

		SizeF DesignerUnitToPrintUnit(SizeF size)
		{
			return new SizeF()
			{
				Width = size.Width * DESIGNER_UNIT_TO_PRINT_UNIT,
				Height = size.Height * DESIGNER_UNIT_TO_PRINT_UNIT
			};
		}

		PointF DesignerUnitToPoint(PointF point)
		{
			return new PointF()
			{
				X = point.X * DESIGNER_UNIT_TO_PRINT_UNIT,
				Y = point.Y * DESIGNER_UNIT_TO_PRINT_UNIT
			};
		}
		PaddingF DesignerUnitToPoint(Padding padding)
		{
			return new PaddingF()
			{
				Top = padding.Top * DESIGNER_UNIT_TO_PRINT_UNIT,
				Bottom = padding.Bottom * DESIGNER_UNIT_TO_PRINT_UNIT,
				Left = padding.Left * DESIGNER_UNIT_TO_PRINT_UNIT,
				Right = padding.Right * DESIGNER_UNIT_TO_PRINT_UNIT
			};
		}

		void pd_PrintPage(object sender, PrintPageEventArgs e)
		{
			// With either count zero nothing is drawn and HasMorePages stays false, so the run
			// ends after one blank page.
			int badgesPerPage = badgeCountX * badgeCountY;
			if (badgesPerPage == 0)
			{
				return;
			}

			// Graphics.Transform returns a copy, so it is changed, assigned back, then disposed.
			Matrix transform = e.Graphics.Transform;

			transform.Translate(badgePageOrigin.X, badgePageOrigin.Y);
			if (isPrintPreview)
			{
				// A printer's origin is its printable area while the preview's is the paper
				// corner, so the offset is added only in preview to place badges alike.
				transform.Translate(e.PageSettings.PrintableArea.Left, e.PageSettings.PrintableArea.Top);
			}
			e.Graphics.Transform = transform;
			transform.Dispose();

			for (int i = 0; i < badgesPerPage && currentRowIndex < rows.Length; i++)
			{
				// Badges fill left to right, then down: with BadgeCountX 3, i = 4 is row 1, column
				// 1, at x = one width plus one margin.
				int rowIndex = i / badgeCountX;
				int columnIndex = i % badgeCountX;
				RowData row = rows[currentRowIndex];

				using (new MatrixScope(e.Graphics))
				{
					Matrix badgeTransform = e.Graphics.Transform;
					float x = columnIndex * badgeSize.Width;
					float y = rowIndex * badgeSize.Height;
					if (columnIndex > 0)
					{
						x += columnIndex * badgeBetweenMargin.Width;
					}
					if (rowIndex > 0)
					{
						y += rowIndex * badgeBetweenMargin.Height;
					}

					badgeTransform.Translate(x, y);

					e.Graphics.Transform = badgeTransform;
					badgeTransform.Dispose();

					PrintBadge(row, e);

					// Shared across the pages of a run, so each PrintPage call goes on from the
					// next unprinted row.
					currentRowIndex++;
				}
			}

			// HasMorePages defaults to false, so the run stops once every row is drawn.
			if (currentRowIndex < rows.Length)
			{
				e.HasMorePages = true;
			}
		}

		void pd_EndPrint(object sender, PrintEventArgs e)
		{ }

		void pd_BeginPrint(object sender, PrintEventArgs e)
		{
			// Each run of the document, the preview's and then a print from it, starts at the first row.
			currentRowIndex = 0;
		}

		public void Start(IWin32Window owner)
		{
			if (isPrintPreview)
			{
				using (PrintPreviewDialog dlgPreview = new PrintPreviewDialog())
				{
					dlgPreview.WindowState = FormWindowState.Maximized;
					dlgPreview.Document = pd;

					dlgPreview.ShowDialog(owner);
				}
			}
			else
			{
				pd.Print();
			}
		}

		void PrintBadge(RowData rowData, PrintPageEventArgs e)
		{
			// Controls draw in collection order; the base control is skipped and any other
			// non-label type throws out of the page handler.
			foreach (CardControl control in project.FrontPanel.Controls)
			{
				CardControlType type = control.Type;
				switch (type)
				{
					case CardControlType.Base:
						break;
					case CardControlType.Label:
						PrintLabel(rowData, e, control);
						break;
					default:
						throw new Exception("Unsupported control type: " + type);
				}
			}
		}

		void PrintLabel(RowData rowData, PrintPageEventArgs e, CardControl control)
		{
			// Location
			PointF location = DesignerUnitToPoint(control.Location);
			// Size
			SizeF size = DesignerUnitToPrintUnit(control.Size);
			// Font
			Font font = (Font)control.GetProperty("Font");
			// A separate Font, disposed after drawing, leaves the control's own font untouched.
			Font sizedFont = new Font(font.FontFamily, font.SizeInPoints, font.Style, font.Unit);
			// Color
			Color color = (Color)control.GetProperty("ForeColor");
			Brush brush = new SolidBrush(color);
			// Alignment
			ContentAlignment textAlignment = (ContentAlignment)control.GetProperty("TextAlign");
			ContentAlignmentDetails contentAlignment = AlignmentHelprs.GetContentAlignmentDetails(textAlignment);
			// Text
			string text;
			// Label text joins, per data source row, prefix, field value and suffix: prefix "No. "
			// on column ID with ID 12 gives "No. 12"; each named column must be in Fields with a
			// non-null value.
			DataSourceProperties filter = control.GetProperty<DataSourceProperties>("DataSourceFilter", null);
			if (filter != null &&
				filter.TBL_LabelProperties.Rows.Count > 0)
			{
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				foreach (DataSourceProperties.TBL_LabelPropertiesRow labelProperty in filter.TBL_LabelProperties.Rows)
				{
					if (!labelProperty.IsPREFIX_VALUENull())
					{
						builder.Append(labelProperty.PREFIX_VALUE);
					}
					builder.Append(rowData.Fields[labelProperty.DATA_COLUMN_NAME].ToString());
					if (!labelProperty.IsSUFFIX_VALUENull())
					{
						builder.Append(labelProperty.SUFFIX_VALUE);
					}
				}
				text = builder.ToString();
			}
			else
			{
				text = (string)control.GetProperty("Text");
			}

			// Location and size are scaled and relative to the badge origin set by the page
			// handler.
			RectangleF bounds = new RectangleF(location, size);

			StringFormat format = new StringFormat()
			{
				Alignment = contentAlignment.Alignment,
				LineAlignment = contentAlignment.LineAlignment
			};

			e.Graphics.DrawString(text, sizedFont, brush, bounds, format);
			sizedFont.Dispose();
			brush.Dispose();
			format.Dispose();
		}
	}
}
