/*
 * Builds the two help tables in code. The constructor fills the XAML grids table1 (3 columns) and
 * table2 (2 columns) with a header row and five body rows. Each cell's text is looked up in the
 * resource strings by a name built from the prefix, row and column.
 */
using System.Windows;
using System.Windows.Controls;
using JalraLio.Resources;

namespace JalraLio.View
{
    /// <summary>
    /// The activity-level help: two tables whose headers and cells are the ACTIVITY_HELP_TABLE_1_* and
    /// ACTIVITY_HELP_TABLE_2_* texts.
    /// </summary>
    public partial class PhysicalActivityDetailsWindow : UserControl
    {
        public PhysicalActivityDetailsWindow()
        {
            InitializeComponent();
            fillTable(table1, "ACTIVITY_HELP_TABLE_1_", 3);
            fillTable(table2, "ACTIVITY_HELP_TABLE_2_", 2);
        }

        private static void fillTable(Grid table, string prefix, int columns)
        {
            // Six auto-height rows: row 0 for the headers and rows 1 to 5 for the cells.
            for (int row = 0; row <= 5; row++)
            {
                table.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            for (int col = 1; col <= columns; col++)
            {
                table.ColumnDefinitions.Add(new ColumnDefinition());
                // With prefix "ACTIVITY_HELP_TABLE_2_" and col 2, the header name is
                // "ACTIVITY_HELP_TABLE_2_COL_2_HEADER" and it goes in grid column 1. GetString
                // returns null for a missing name, which shows as an empty cell.
                addCell(table, Resource.ResourceManager.GetString(prefix + "COL_" + col + "_HEADER", Resource.Culture), 0, col - 1, FontWeights.Bold);
                for (int row = 1; row <= 5; row++)
                {
                    // For row 3 of that column, the name is "ACTIVITY_HELP_TABLE_2_ROW_3_COL_2".
                    addCell(table, Resource.ResourceManager.GetString(prefix + "ROW_" + row + "_COL_" + col, Resource.Culture), row, col - 1, FontWeights.Normal);
                }
            }
        }

        private static void addCell(Grid table, string text, int row, int col, FontWeight weight)
        {
            TextBlock cell = new TextBlock { Text = text, FontWeight = weight, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 12, 6) };
            Grid.SetRow(cell, row);
            Grid.SetColumn(cell, col);
            table.Children.Add(cell);
        }
    }
}
