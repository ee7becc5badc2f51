/*
 * Draws a check box on top of the normal header painting, centred in the cell. Each mouse click
 * flips CheckAll and invalidates the cell, so the grid repaints the box in its new state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// A column header cell showing a check box. A click on the header toggles CheckAll; the
    /// grid's header click handler then copies it into the column's cells.
    /// </summary>
    public class DGVColumnHeader : DataGridViewColumnHeaderCell
    {
        public bool CheckAll { get; set; }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue,
                errorText, cellStyle, advancedBorderStyle, paintParts);

            Size size = CheckBoxRenderer.GetGlyphSize(graphics, CheckBoxState.UncheckedNormal);
            // Centring uses integer division: a 30-pixel-wide cell with a 13-pixel glyph puts the
            // box at X + 8.
            Point location = new Point(cellBounds.X + (cellBounds.Width - size.Width) / 2,
                                       cellBounds.Y + (cellBounds.Height - size.Height) / 2);
            CheckBoxRenderer.DrawCheckBox(graphics, location, CheckAll ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal);
        }

        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            // CheckAll is toggled before the base call, so anything raised from there already sees
            // the new value.
            CheckAll = !CheckAll;
            // A header cell that has not been added to a grid has no DataGridView, so there is
            // nothing to repaint.
            if (DataGridView != null)
            {
                DataGridView.InvalidateCell(this);
            }
            base.OnMouseClick(e);
        }
    }
}
