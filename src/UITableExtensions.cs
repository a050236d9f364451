/*
 * Estimates a UITable's total size. Children are placed in column and row cells in the table's
 * order, each child's bounds are scaled by its local scale, and the column widths and row heights
 * are summed, each with padding on both sides.
 */
using UnityEngine;

public static class UITableExtensions 
{
    public static Vector2 Size(this UITable table) 
    {
        // With columns 0, every child sits in one row. With 5 children and 2 columns, rows = (5+1)/2
        // = 3.
        int rows = table.columns > 0 ? Mathf.Max(1, (table.children.Count + table.columns - 1) / table.columns) : 1;
        int columns = table.columns > 0 ? table.columns : table.children.Count;

        // Each Bounds starts at the origin with zero size, so Encapsulate grows it from there.
        Bounds[] bounds = new Bounds[columns];
        Bounds[] boundsY = new Bounds[rows];
        
        int x = 0, y = 0;

        for (int i = 0, imax = table.children.Count; i < imax; ++i) {
            Transform t = table.children[i];
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t);
            Vector3 scale = t.localScale;
            b.min = Vector3.Scale(b.min, scale);
            b.max = Vector3.Scale(b.max, scale);
            bounds[x].Encapsulate(b);
            boundsY[y].Encapsulate(b);
            // With columns 0, x never wraps, so child i fills column i, matching columns = child
            // count.
            if (++x >= table.columns && table.columns > 0) {
                x = 0;
                ++y;
            }
        }
        
        Vector2 totalPadding = new Vector2(0f, 0f);

        for (x = 0; x < columns; ++x) {
            Bounds bound = bounds[x];
            // For example, two columns 100 and 80 wide with padding.x 5 give 110 + 90 = 200.
            totalPadding.x += bound.size.x;
            totalPadding.x += table.padding.x * 2f;
        }

        for (y = 0; y < rows; ++y) {
            Bounds bound = boundsY[y];
            totalPadding.y += bound.size.y;
            totalPadding.y += table.padding.y * 2f;
        }

        return totalPadding;
    }
}
