/*
 * Extends Grid with attached properties that build row and column definitions from a short text
 * list and place children in cells by their position in Children. Rows and Columns are parsed by
 * GetLengths into GridLength values when they change. The auto flags, spans and remainders make
 * AutoArrange set Grid.Row and Grid.Column on each child, adding Auto-sized definitions where an
 * index has none yet. AutoArrange runs when an auto property changes on an AutoGrid and when a
 * visual child is added or removed, and both parsing and arranging map positions through
 * GetRowIndex or GetColumnIndex.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.MvvmTools.Controls;

public class AutoGrid : Grid
{
    #region Rows

    /// <summary>
    /// Identifies the <see cref="Rows"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty RowsProperty = DependencyProperty.RegisterAttached("Rows", typeof(string),
        typeof(AutoGrid),
        new PropertyMetadata(string.Empty, OnRowsChanged));


    /// <summary>
    /// Rows holds a list such as "Auto,*,40"; setting it on any Grid, not only an AutoGrid,
    /// rebuilds that grid's row definitions.
    /// </summary>
    public static string GetRows(DependencyObject o)
    {
        return (string)o.GetValue(RowsProperty);
    }

    public static void SetRows(DependencyObject o, string value)
    {
        o.SetValue(RowsProperty, value);
    }

    #endregion

    #region Columns

    /// <summary>
    /// Identifies the <see cref="Columns"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ColumnsProperty =
        DependencyProperty.RegisterAttached("Columns", typeof(string), typeof(AutoGrid),
            new PropertyMetadata(string.Empty,
                OnColumnsChanged));

    #endregion

    public static string GetColumns(DependencyObject o)
    {
        return (string)o.GetValue(ColumnsProperty);
    }

    public static void SetColumns(DependencyObject o, string value)
    {
        o.SetValue(ColumnsProperty, value);
    }


    public static readonly DependencyProperty AutoRowsProperty =
        DependencyProperty.RegisterAttached("AutoRows", typeof(bool), typeof(AutoGrid),
            new PropertyMetadata(false,
                                   OnAutoChanged));

    public static bool GetAutoRows(DependencyObject o)
    {
        return (bool)o.GetValue(AutoRowsProperty);
    }

    public static void SetAutoRows(DependencyObject o, bool value)
    {
        o.SetValue(AutoRowsProperty, value);
    }

    public static readonly DependencyProperty AutoColumnsProperty =
        DependencyProperty.RegisterAttached("AutoColumns", typeof(bool), typeof(AutoGrid),
            new PropertyMetadata(false,
                                   OnAutoChanged));

    public static bool GetAutoColumns(DependencyObject o)
    {
        return (bool)o.GetValue(AutoColumnsProperty);
    }

    public static void SetAutoColumns(DependencyObject o, bool value)
    {
        o.SetValue(AutoColumnsProperty, value);
    }

    /// <summary>
    /// Number of consecutive children that share one row, e.g. with 3, children 0 to 2 go to row 0
    /// and 3 to 5 to row 1; 0 leaves the index undivided.
    /// </summary>
    public static readonly DependencyProperty AutoRowSpanProperty =
        DependencyProperty.RegisterAttached("AutoRowSpan", typeof(int), typeof(AutoGrid),
            new PropertyMetadata(0,
                                   OnAutoChanged));


    public static int GetAutoRowSpan(DependencyObject o)
    {
        return (int)o.GetValue(AutoRowSpanProperty);
    }

    public static void SetAutoRowSpan(DependencyObject o, int value)
    {
        o.SetValue(AutoRowSpanProperty, value);
    }

    public static readonly DependencyProperty AutoColumnSpanProperty =
        DependencyProperty.RegisterAttached("AutoColumnSpan", typeof(int), typeof(AutoGrid),
            new PropertyMetadata(0,
                                   OnAutoChanged));

    public static int GetAutoColumnSpan(DependencyObject o)
    {
        return (int)o.GetValue(AutoColumnSpanProperty);
    }

    public static void SetAutoColumnSpan(DependencyObject o, int value)
    {
        o.SetValue(AutoColumnSpanProperty, value);
    }

    /// <summary>
    /// Wraps the row index by modulo, e.g. with 2 the rows run 0,1,0,1; 0 or less turns wrapping
    /// off.
    /// </summary>
    public static readonly DependencyProperty AutoRowRemProperty =
        DependencyProperty.RegisterAttached("AutoRowRem", typeof(int), typeof(AutoGrid),
            new PropertyMetadata(0,
                                   OnAutoChanged));


    public static int GetAutoRowRem(DependencyObject o)
    {
        return (int)o.GetValue(AutoRowRemProperty);
    }

    public static void SetAutoRowRem(DependencyObject o, int value)
    {
        o.SetValue(AutoRowRemProperty, value);
    }

    public static readonly DependencyProperty AutoColumnRemProperty =
        DependencyProperty.RegisterAttached("AutoColumnRem", typeof(int), typeof(AutoGrid),
            new PropertyMetadata(0,
                                   OnAutoChanged));

    public static int GetAutoColumnRem(DependencyObject o)
    {
        return (int)o.GetValue(AutoColumnRemProperty);
    }

    public static void SetAutoColumnRem(DependencyObject o, int value)
    {
        o.SetValue(AutoColumnRemProperty, value);
    }


    /// <summary>
    /// Only an AutoGrid arranges its children; on other elements these properties have no effect
    /// here.
    /// </summary>
    private static void OnAutoChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
    {
        if (!(d is AutoGrid grid))
            return;

        grid.AutoArrange();
    }


    /// <summary>
    /// Example: AutoRowSpan=2 with AutoColumnRem=2 puts six children at
    /// (0,0),(0,1),(1,0),(1,1),(2,0),(2,1), three rows of two. With only AutoRows set, each child
    /// gets the row equal to its index.
    /// </summary>
    private void AutoArrange()
    {
        if (GetAutoRows(this) || GetAutoRowSpan(this) > 0 || GetAutoRowRem(this) > 0)
            for (var i = 0; i < Children.Count; i++)
            {
                var idx = GetRowIndex(this, i);
                // One Auto-height row is appended when the index is past the last definition; rows
                // already defined, e.g. from Rows, keep their height.
                if (idx >= RowDefinitions.Count)
                    RowDefinitions.Add(new RowDefinition
                        { Height = GridLength.Auto });
                SetRow(Children[i], idx);
            }

        if (GetAutoColumns(this) || GetAutoColumnSpan(this) > 0 || GetAutoColumnRem(this) > 0)
            for (var i = 0; i < Children.Count; i++)
            {
                var idx = GetColumnIndex(this, i);
                if (idx >= ColumnDefinitions.Count)
                    ColumnDefinitions.Add(new ColumnDefinition
                        { Width = GridLength.Auto });
                SetColumn(Children[i], idx);
            }
    }

    /// <inheritdoc />
    protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
    {
        base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        // An insertion or removal shifts the positions of later children, so every child is
        // reindexed.
        AutoArrange();
    }

    /// <summary>
    /// Rows is parsed with the AutoRowSpan and AutoRowRem values current at that moment; changing
    /// them later only re-runs AutoArrange, so the order in which the properties are set affects
    /// the result.
    /// </summary>
    private static void OnRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
    {
        if (!(d is Grid grid))
            return;

        // Old definitions go first, so an empty string leaves the grid with no row definitions.
        grid.RowDefinitions.Clear();
        var lengths = GetLengths(args.NewValue.ToString());
        if (lengths == null)
            return;

        // Entries mapping to the same row overwrite each other: with AutoRowSpan=2 and
        // "Auto,*,*,*", i=0 and i=1 both give row 0 the height lengths[0], i=2 and i=3 give row 1
        // lengths[1], leaving two rows, Auto and *.
        for (var i = 0; i < lengths.Count; i++)
        {
            var idx = GetRowIndex(grid, i);
            if (idx >= grid.RowDefinitions.Count)
                grid.RowDefinitions.Add(new RowDefinition
                    { Height = lengths[idx] });
            else
                grid.RowDefinitions[idx].Height = lengths[idx];
        }
    }

    private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
    {
        if (!(d is Grid grid))
            return;

        grid.ColumnDefinitions.Clear();

        var lengths = GetLengths(args.NewValue.ToString());
        if (lengths == null)
            return;

        for (var i = 0; i < lengths.Count; i++)
        {
            var idx = GetColumnIndex(grid, i);
            if (idx >= grid.ColumnDefinitions.Count)
                grid.ColumnDefinitions.Add(new ColumnDefinition
                    { Width = lengths[idx] });
            else
                grid.ColumnDefinitions[idx].Width = lengths[idx];
        }
    }

    /// <summary>
    /// Example: span 2 and rem 3 turn position 7 into 7/2=3, then 3%3=0.
    /// </summary>
    private static int GetRowIndex(Grid grid, int i)
    {
        var result = i;
        if (GetAutoRowSpan(grid) != 0)
            result /= GetAutoRowSpan(grid);
        if (GetAutoRowRem(grid) > 0)
            result %= GetAutoRowRem(grid);
        return result;
    }

    private static int GetColumnIndex(Grid grid, int i)
    {
        var result = i;
        if (GetAutoColumnSpan(grid) != 0)
            result /= GetAutoColumnSpan(grid);
        if (GetAutoColumnRem(grid) > 0)
            result %= GetAutoColumnRem(grid);
        return result;
    }

    /// <summary>
    /// Gets the lengths.
    /// </summary>
    /// <param name="args">The args.</param>
    /// <returns></returns>
    private static IList<GridLength> GetLengths(string args)
    {
        if (string.IsNullOrEmpty(args))
            return null;

        // Both ',' and ';' separate entries, and a blank entry, as in "40,,*", becomes Auto.
        var lengths = args.Split(new[] { ',', ';' });
        if (lengths.Length == 0)
            return null;

        var result = new List<GridLength>();
        for (var i = 0; i < lengths.Length; i++)
        {
            var length = lengths[i].Trim();
            // Any token starting with 'A' in either case counts as Auto; the rest of it is not
            // checked.
            if (string.IsNullOrEmpty(length) || char.ToUpper(length[0]) == 'A')
                result.Add(GridLength.Auto);
            else if (length.EndsWith("*"))
            {
                // Every '*' is removed, so "2*" weighs 2 and a bare "*" weighs 1.
                var weightStr = length.Replace("*", "");
                if (string.IsNullOrEmpty(weightStr))
                    weightStr = "1";
                result.Add(new GridLength(double.Parse(weightStr), GridUnitType.Star));
            }
            else
            {
                // Other text is a pixel size read with double.Parse, which uses the current
                // culture and throws FormatException on text such as "40px".
                result.Add(new GridLength(double.Parse(length), GridUnitType.Pixel));
            }
        }

        return result;
    }
}
