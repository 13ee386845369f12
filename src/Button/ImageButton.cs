using System;
using System.Drawing;
using System.Windows.Forms;

namespace Button
{
	/// <summary>
	/// A button drawn from two bitmaps: ButtonImage normally, ButtonPressedImage while the
	/// pointer holds it down. Its Text is drawn over the image when ShowText is set, wrapped
	/// when MultiLine is set, and a frame is drawn around it when ShowFrame is set.
	/// </summary>
	public class ImageButton : Control
	{
		private Image m_imgButton;
		private Image m_imgPressed;
		private bool m_bShowText = true;
		private bool m_bMultiLine;
		private bool m_bShowFrame = true;
		private bool m_bPressed;

		public Image ButtonImage
		{
			get { return m_imgButton; }
			set { m_imgButton = value; Invalidate(); }
		}

		public Image ButtonPressedImage
		{
			get { return m_imgPressed; }
			set { m_imgPressed = value; Invalidate(); }
		}

		public bool ShowText
		{
			get { return m_bShowText; }
			set { m_bShowText = value; Invalidate(); }
		}

		public bool MultiLine
		{
			get { return m_bMultiLine; }
			set { m_bMultiLine = value; Invalidate(); }
		}

		public bool ShowFrame
		{
			get { return m_bShowFrame; }
			set { m_bShowFrame = value; Invalidate(); }
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			m_bPressed = true;
			Invalidate();
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			m_bPressed = false;
			Invalidate();
			base.OnMouseUp(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			Image img = (m_bPressed && m_imgPressed != null) ? m_imgPressed : m_imgButton;
			if (img != null)
			{
				g.DrawImage(img, ClientRectangle);
			}
			if (m_bShowText && Text.Length > 0)
			{
				StringFormat sf = new StringFormat();
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;
				if (!m_bMultiLine)
				{
					sf.FormatFlags = StringFormatFlags.NoWrap;
				}
				using (Brush brush = new SolidBrush(ForeColor))
				{
					g.DrawString(Text, Font, brush, ClientRectangle, sf);
				}
			}
			if (m_bShowFrame)
			{
				using (Pen pen = new Pen(ForeColor))
				{
					g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
				}
			}
			base.OnPaint(e);
		}
	}
}
