// Stands in for the diagramming library the program imports: the toolbox control. It lists the
// nodes added to it, each its image and text, and dragging one starts a copy drag of that node.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MindFusion.Diagramming.WinForms.Controls
{
    /// <summary>
    /// A left press picks row e.Y / RowHeight, where RowHeight is the icon height plus 8. Once the
    /// pointer leaves the system drag rectangle, that node object itself starts a copy drag and the
    /// press is forgotten, so one press gives at most one drag.
    /// </summary>
    public class ItemListView : Control
    {
        private readonly List<ShapeNode> items = new List<ShapeNode>();
        private Size iconSize = new Size(32, 32);
        private int pressedIndex = -1;
        private Point pressPoint;

        public ItemListView()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        public Size IconSize { get => iconSize; set { iconSize = value; Invalidate(); } }

        public void ClearItems()
        {
            items.Clear();
            Invalidate();
        }

        public void AddItem(ShapeNode node)
        {
            items.Add(node);
            Invalidate();
        }

        private int RowHeight => iconSize.Height + 8;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            for (int i = 0; i < items.Count; i++)
            {
                int top = i * RowHeight + 4;
                if (items[i].Image != null)
                    e.Graphics.DrawImage(items[i].Image, new Rectangle(4, top, iconSize.Width, iconSize.Height));
                var textArea = new Rectangle(iconSize.Width + 12, top, Width - iconSize.Width - 12, iconSize.Height);
                TextRenderer.DrawText(e.Graphics, items[i].Text, Font, textArea, ForeColor, TextFormatFlags.VerticalCenter);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int index = e.Y / RowHeight;
            pressedIndex = e.Button == MouseButtons.Left && index < items.Count ? index : -1;
            pressPoint = e.Location;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Size dragSize = SystemInformation.DragSize;
            if (pressedIndex < 0 || (Math.Abs(e.X - pressPoint.X) <= dragSize.Width && Math.Abs(e.Y - pressPoint.Y) <= dragSize.Height))
                return;
            ShapeNode item = items[pressedIndex];
            pressedIndex = -1;
            DoDragDrop(item, DragDropEffects.Copy);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            pressedIndex = -1;
        }
    }
}
