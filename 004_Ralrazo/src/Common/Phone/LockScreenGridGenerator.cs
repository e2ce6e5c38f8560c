/*
 * Builds a randomized mosaic layout for a lock screen image and emits it as a XAML string.
 * GenerateGrid clears the shared tuple list and calls GenerateMosaic. GenerateMosaic shuffles a
 * mix of 2x2 and 1x1 items and packs them into a 4x8 cell array with first-fit placement,
 * recording each placed item as a tuple. Those tuples become white Border placeholders in a WPF
 * Grid whose columns and rows alternate between squares and thin spacers. GenerateXamlString then
 * reads that Grid back and writes a matching XAML tree of named Image slots, a gradient overlay,
 * two scaled paths and an optional outlined caption. The caption comes from the parameter
 * GenerateGrid stored, so GenerateGrid must run before GenerateXamlString for the caption to
 * appear.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralrazo.Common.Phone
{
    /// <summary>
    ///     A Class to Generate Lock Screen
    /// </summary>
    public class LockScreenGridGenerator
    {
        /// <summary>
        /// Unscaled gap between squares. It is public and mutable, and it is read at each layout
        /// call, so changing it affects every later grid.
        /// </summary>
        public static double SpaceDimension = 2;
        /// <summary>
        /// Unscaled square side. Four squares plus three gaps give 4*118.5 + 3*2 = 480, the same
        /// width GenerateXamlString uses for the root grid.
        /// </summary>
        public static double SquareDimension = 118.5;
        /// <summary>
        /// The logical placement array has 4 columns and 8 rows, which is 32 cells.
        /// </summary>
        private const int ColumnCount = 4;
        private const int RowCount = 8;
        /// <summary>
        /// Six 2x2 items use 24 cells, and with 20 single items that is 44 cells of demand for 32
        /// cells, so some items find no place and are dropped.
        /// </summary>
        private const int NumberOfBigImages = 6;
        /// <summary>
        /// Shared static result of GenerateMosaic: Item1 is the item number as a string, Item2 and
        /// Item3 are the WPF grid column and row, and Item4 is the span. GenerateGrid clears it
        /// before each run, and LayoutGrid and the returned count read it.
        /// </summary>
        private static readonly IList<Tuple<string, int, int, int>> ListOfTuples = new List<Tuple<string, int, int, int>>();
        /// <summary>
        /// Caption text stored by GenerateGrid and read later by GenerateXamlString.
        /// </summary>
        private static string lockScreenParam;

        /// <summary>
        ///     Method to generate random selection from available images.
        /// </summary>
        /// <param name="list">Array containing image locations.</param>
        /// <returns>List containing the generated sequence.</returns>
        private static IEnumerable<int> GenerateRandomSelection(IList<int> list)
        {
            // Seeded from the clock, so the order varies between calls. The cast keeps only the
            // low 32 bits of the tick count.
            var randomSequence = new Random((int) DateTime.Now.Ticks);

            // index tracks the last valid position of the shrinking list. It is recomputed after
            // each removal, and the loop ends once the list is empty.
            var index = list.Count - 1;
            var outputList = new List<int>();

            while (index >= 0)
            {
                // The upper bound is exclusive, so any of the index+1 remaining items can be drawn
                // with equal chance.
                var rand = randomSequence.Next(0, index + 1);
                var randomItem = list[rand];
                // Removing the drawn item mutates the caller's list, which is empty when the
                // method returns. Example: [4,1,1] might yield [1,4,1].
                list.RemoveAt(rand);
                outputList.Add(randomItem);
                index = list.Count - 1;
            }
            return outputList;
        }

        /// <summary>
        ///     Method to add items to the Grid
        /// </summary>
        /// <param name="itemNumber">item number.</param>
        /// <param name="col">column number.</param>
        /// <param name="row">row number.</param>
        /// <param name="size">size of the item.</param>
        /// <returns>Tuple containing the image name, column number, row number and size</returns>
        private static Tuple<string, int, int, int> CreateTuple(int itemNumber, int col, int row, int size)
        {
            // The logical cell is doubled because spacer columns and rows are interleaved in the
            // WPF grid. A 2x2 item spans 3 tracks: cell, spacer, cell. Example: col 1, row 2, size
            // 4 gives column 2, row 4, span 3.
            return new Tuple<string, int, int, int>(Convert.ToString(itemNumber), col*2, row*2, size == 1 ? 1 : 3);
        }

        /// <summary>
        /// Scans row by row, left to right, and returns the first empty cell where the item fits.
        /// The result is {row, column}, or null when nothing fits. itemSize is the side length: 1
        /// or 2.
        /// </summary>
        private static int[] GetNextAvailablePosition(int[][] grid, int itemSize)
        {
            for (var i = 0; i < grid.Length; i++)
            {
                for (var j = 0; j < grid[i].Length; j++)
                {
                    // -1 marks an empty cell, as set by FillGrid.
                    if (grid[i][j] == -1)
                    {
                        // Rejects a start row where the item would run past the last row. Example:
                        // size 2 at row 7 gives 7+2 = 9 > 8.
                        if (i + itemSize <= grid.Length)
                        {
                            var enoughSpace = true;

                            // Checks the following itemSize-1 cells in the same row. For size 1
                            // the loop does not run, so any empty cell qualifies.
                            for (var k = 1; k <= itemSize - 1; k++)
                            {
                                if (j + k < grid[i].Length)
                                {
                                    if (grid[i][j + k] != -1)
                                    {
                                        enoughSpace = false;
                                        break;
                                    }
                                }
                                else
                                {
                                    // A needed cell beyond the right edge means the item cannot
                                    // start here. Example: size 2 at column 3 needs column 4.
                                    enoughSpace = false;
                                    break;
                                }
                            }

                            if (enoughSpace)
                            {
                                // Row comes first, then column, and GenerateMosaic indexes the
                                // result in that order.
                                return new[] {i, j};
                            }
                        }
                    }
                }
            }
            // The caller treats null as "skip this item".
            return null;
        }

        /// <summary>
        ///     Method to add item to the grid.
        /// </summary>
        /// <param name="grid">Grid to add items to.</param>
        /// <param name="tuple">Tuple containing size and location of the item.</param>
        private static void PlaceItem(Grid grid, Tuple<string, int, int, int> tuple)
        {
            // A plain white Border stands in for an image. Only its grid position and spans are
            // later read by GenerateXamlString.
            var border = new Border {Background = new SolidColorBrush(Colors.White)};
            Grid.SetColumn(border, tuple.Item2);
            Grid.SetRow(border, tuple.Item3);
            // The same span is used for columns and rows, so each item stays square.
            Grid.SetColumnSpan(border, tuple.Item4);
            Grid.SetRowSpan(border, tuple.Item4);

            grid.Children.Add(border);
        }

        /// <summary>
        ///     Method to add spacer columns in the Grid
        /// </summary>
        /// <param name="grid">Grid for adding spacer columns</param>
        private static void AddSpacerColumn(Grid grid)
        {
            // Rounds up to whole units. Example: a scale of 1.6 gives 2*1.6 = 3.2, which becomes
            // 4.
            var width = Math.Ceiling(SpaceDimension*ResolutionHelper.CurrentScale);
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(width)});
        }

        /// <summary>
        ///     Method to add spacer rows in the Grid
        /// </summary>
        /// <param name="grid">Grid for adding spacer rows</param>
        private static void AddSpacerRow(Grid grid)
        {
            var width = Math.Ceiling(SpaceDimension*ResolutionHelper.CurrentScale);
            grid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(width)});
        }

        /// <summary>
        ///     Method to initialise the grid array with empty cells.
        /// </summary>
        /// <param name="array">Array to fill.</param>
        private static void FillGrid(int[][] array)
        {
            // Every row gets its own ColumnCount-wide array set to -1, the empty marker the
            // placement search relies on.
            for (var i = 0; i < array.Length; i++)
            {
                // The caller sizes the outer array to RowCount.
                array[i] = new int[ColumnCount];
                for (var j = 0; j < array[i].Length; j++)
                {
                    array[i][j] = -1;
                }
            }
        }

        /// <summary>
        ///     Method to arrange lock screen images into a mosaic
        /// </summary>
        public static void GenerateMosaic()
        {
            /* Create grid array */
            var gridArray = new int[RowCount][];

            /* Populate grid array with -1's (Indicates to fill in things)  */
            FillGrid(gridArray);

            /* Pre-generate the 2x2 and 1x1 images that we need to fill the space */
            var listOfItemSizes = new List<int>();
            // Queues the 2x2 items, recorded by area (4) and turned into side length (2) through
            // Math.Sqrt when placed.
            for (var i = 0; i < NumberOfBigImages; i++)
            {
                listOfItemSizes.Add(4);
            }
            // Queues 20 single-cell items.
            for (var i = 0; i < 20; i++)
            {
                listOfItemSizes.Add(1);
            }
            /* Randomize the sequence of 1x1 and 2x2 images */
            var sequenceOfItemSizes = GenerateRandomSelection(listOfItemSizes);

            // Counts every item in the sequence, placed or not, so item numbers in ListOfTuples
            // can have gaps.
            var itemNumber = 0;

            /* Run through randomized sequence */
            foreach (var size in sequenceOfItemSizes)
            {
                /* find the next available position for the item in the grid */
                var position = GetNextAvailablePosition(gridArray, (int) Math.Sqrt(size));

                /* if there is a position available then.. */
                if (position != null)
                {
                    // For a 2x2 item, writes all four cells so later searches see them as
                    // occupied.
                    if (size == 4)
                    {
                        gridArray[position[0]][position[1]] = itemNumber;
                        gridArray[position[0]][position[1] + 1] = itemNumber;
                        gridArray[position[0] + 1][position[1]] = itemNumber;
                        gridArray[position[0] + 1][position[1] + 1] = itemNumber;
                        // The position is {row, col}, but CreateTuple takes column first, hence
                        // the swapped indexes.
                        ListOfTuples.Add(CreateTuple(itemNumber, position[1], position[0], 4));
                    }
                    else if (size == 1)
                    {
                        gridArray[position[0]][position[1]] = itemNumber;
                        // A single item marks just its one cell.
                        ListOfTuples.Add(CreateTuple(itemNumber, position[1], position[0], 1));
                    }
                }

                // Incremented even when no position was found.
                itemNumber++;
            }
        }

        /// <summary>
        ///     A method that arranges the lock screen grid to the screen
        /// </summary>
        /// <param name="screenParameter">Parameter to be displayed as a caption over the lock screen grid</param>
        /// <returns>Tuple containing the Grid created using the images and the count of images in the grid</returns>
        public static Tuple<FrameworkElement, int> GenerateGrid(string screenParameter)
        {
            // Stores the caption before layout so a later GenerateXamlString call can use it.
            lockScreenParam = screenParameter;
            // ListOfTuples is static and GenerateMosaic only appends, so it must be cleared first
            // or items from earlier calls would pile up.
            ListOfTuples.Clear();
            // Fills ListOfTuples, which LayoutGrid reads below.
            GenerateMosaic();

            var grid = new Grid();

            // The square side scaled and rounded up. Example: at scale 1.5, 118.5*1.5 = 177.75,
            // which becomes 178.
            var width = Math.Ceiling(SquareDimension*ResolutionHelper.CurrentScale);

            for (var i = 0; i < ColumnCount; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(width)});
                // Spacers go only between squares, giving 4 + 3 = 7 column definitions, so even
                // indices are squares and odd indices are gaps.
                if (i < ColumnCount - 1)
                {
                    AddSpacerColumn(grid);
                }
            }

            for (var i = 0; i < RowCount; i++)
            {
                // Rows reuse the column width so cells are square. With spacers there are 8 + 7 =
                // 15 row definitions.
                grid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(width)});
                if (i < RowCount - 1)
                {
                    AddSpacerRow(grid);
                }
            }

            // Must follow the definitions, since children are positioned by the indices those
            // definitions create.
            LayoutGrid(grid);

            // The count is the number of items actually placed, not the 26 queued.
            return new Tuple<FrameworkElement, int>(grid, ListOfTuples.Count);
        }

        /// <summary>
        ///     Method to arrange grid items.
        /// </summary>
        /// <param name="grid">The Grid containing items to be arranged.</param>
        private static void LayoutGrid(Grid grid)
        {
            // Children are added in placement order, which later decides which Image index each
            // slot gets.
            foreach (var tuple in ListOfTuples)
            {
                PlaceItem(grid, tuple);
            }
        }

        /// <summary>
        ///     Escapes a value for use in a XAML attribute.
        /// </summary>
        /// <param name="value">The value to escape.</param>
        /// <returns>The escaped value.</returns>
        private static string EscapeXamlAttribute(string value)
        {
            // & is replaced first so the entities added afterwards are not escaped again. Example:
            // a&<b becomes a&amp;&lt;b.
            var escaped = value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
            // A leading { would otherwise be read as a XAML markup extension. The {} prefix makes
            // it literal, so {x} becomes {}{x}.
            return escaped.StartsWith("{") ? "{}" + escaped : escaped;
        }

        /// <summary>
        ///     Method to Generate an XAML for the lock screen.
        /// </summary>
        /// <param name="grid">The grid to get the XAML string for.</param>
        /// <returns>The XAML string for the given grid.</returns>
        public static string GenerateXamlString(Grid grid)
        {
            var scaleFactor = ResolutionHelper.CurrentScale;

            // HD720p gets a height of 853 and every other resolution gets 800, both scaled and
            // rounded up.
            var gridHeight =
                Math.Ceiling((ResolutionHelper.CurrentResolution == Resolutions.HD720p ? 853 : 800)*scaleFactor);
            var gridWidth = Math.Ceiling(480d*scaleFactor);

            var margin = Math.Ceiling(18d*scaleFactor);
            var topRowMargin = Math.Ceiling(40d*scaleFactor);
            var textSize = Math.Ceiling(30d*scaleFactor);
            var borderThickness = Math.Ceiling(1d*scaleFactor);
            // Not rounded, because it is a scale factor. Example: at scale 1.5 it is 0.51.
            var logoSizeReductionRatio = 0.340*scaleFactor;

            // Invariant culture guarantees a dot as the decimal separator, since XAML number
            // parsing expects that.
            var strLogoSizeReductionRatio =
                Convert.ToString(logoSizeReductionRatio, System.Globalization.CultureInfo.InvariantCulture);

            // The root grid hosts three layered children in the same cell: the image grid, the
            // gradient overlay and the top-left caption grid, drawn in that order.
            var returnStringBuilder = new StringBuilder(
                "<Grid xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" Height=\""
                + gridHeight + "\" Width=\"" + gridWidth + "\" Background=\"Black\">\n");

            returnStringBuilder.Append("<Grid>\n");
            returnStringBuilder.Append("\t<Grid.ColumnDefinitions>\n");
            // Copies the column and row definitions from the given grid, spacers included, so the
            // XAML layout matches the generated one.
            foreach (var columnDefinition in grid.ColumnDefinitions)
            {
                returnStringBuilder.Append("\t\t<ColumnDefinition Width=\"" + columnDefinition.Width + "\"/>\n");
            }
            returnStringBuilder.Append("\t</Grid.ColumnDefinitions>\n");

            returnStringBuilder.Append("\t<Grid.RowDefinitions>\n");
            foreach (var rowDefinition in grid.RowDefinitions)
            {
                returnStringBuilder.Append("\t\t<RowDefinition Height=\"" + rowDefinition.Height + "\"/>\n");
            }
            returnStringBuilder.Append("\t</Grid.RowDefinitions>\n");

            var count = 0;

            // Each placeholder child becomes an Image with the same position and spans. Names run
            // Image0, Image1 and so on in child order, so they are contiguous even when item
            // numbers have gaps.
            foreach (FrameworkElement item in grid.Children)
            {
                var column = Grid.GetColumn(item);
                var row = Grid.GetRow(item);
                var columnSpan = Grid.GetColumnSpan(item);
                var rowSpan = Grid.GetRowSpan(item);

                returnStringBuilder.Append("\t<Image Grid.Column=\"" + column + "\" Grid.Row=\"" + row +
                                           "\" Grid.ColumnSpan=\"" + columnSpan + "\" Grid.RowSpan=\"" + rowSpan +
                                           "\" Stretch=\"UniformToFill\" x:Name=\"Image" + count + "\"/>\n");

                count++;
            }
            returnStringBuilder.Append("</Grid>\n");

            // A semi-transparent overlay that is black at the top and bottom and clear in the
            // middle. It comes after the image grid, so it draws over the images.
            returnStringBuilder.Append(
                "<Border Opacity=\"0.75\">\n<Border.Background><LinearGradientBrush StartPoint=\"0,0\" EndPoint=\"0,1\"><GradientStopCollection><GradientStop Color=\"Black\" Offset=\"0\"/><GradientStop Color=\"Transparent\" Offset=\"0.5\"/><GradientStop Color=\"Black\" Offset=\"1\"/>\n");
            returnStringBuilder.Append(
                "</GradientStopCollection></LinearGradientBrush></Border.Background></Border>");

            // Top-left grid with two auto-sized rows: row 0 holds the canvas with the paths, and
            // row 1 holds the caption.
            returnStringBuilder.Append(
                "<Grid HorizontalAlignment=\"Left\" VerticalAlignment=\"Top\"><Grid.RowDefinitions><RowDefinition Height=\"Auto\"/><RowDefinition Height=\"Auto\"/></Grid.RowDefinitions>\n");

            // The canvas is offset by the side margin and the top margin, and the first path is
            // filled white with a thin gray stroke.
            returnStringBuilder.Append("<Canvas Margin=\"" + margin + "," + topRowMargin +
                                       ",0,0\"><Path Fill=\"White\" Stroke=\"DimGray\" StrokeThickness=\"" +
                                       borderThickness +
                                       "\" Data=\"M44.621,5.968c0,0-0.209-2.713-5.265-4.486c-5.056-1.774-7.141-1.461-7.141-1.461s-6.621,0.314-17.307,10.798C4.223,21.306,0.157,36.068,0,42.564c0,0-0.057,5.157,2.19,9.938C4.9,58.97,12.459,64.344,17.202,64.786c0,0,1.955,0.156,1.955-1.957c0.156-1.565-1.094-2.66-1.094-2.66s-4.822-5.737-4.613-16.849c0.417-7.408,1.981-22.693,14.595-33.544c1.302-0.469,1.042,1.043,1.042,1.043l-0.313,82.684c0,0,0.261,14.19-2.971,22.38c0,0-1.094,3.13-0.938,4.33c0.157,1.198,0.834,1.303,1.721,1.303c0.36,0,3.288-0.379,6.932-3.339c6.412-5.738,11.751-13.998,11.103-35.474V5.968z\">\n");
            // Scaling about the top-left corner (CenterX and CenterY of 0) keeps the path anchored
            // at the canvas origin while it shrinks.
            returnStringBuilder.Append(
                "<Path.RenderTransform><ScaleTransform ScaleX=\"" + strLogoSizeReductionRatio +
                "\" ScaleY=\"" + strLogoSizeReductionRatio +
                "\" CenterX=\"0\" CenterY=\"0\"></ScaleTransform></Path.RenderTransform></Path>");

            // The second path shares the canvas origin and the same scale, so both keep their
            // relative placement.
            returnStringBuilder.Append(
                "<Path Fill=\"#EFFFFFFF\" Stroke=\"DimGray\" StrokeThickness=\"" + borderThickness +
                "\" Data=\"M563.084,81.394c0,0-1.858,0.099-2.443,1.974c-0.587,1.876-1.563,6.614-2.345,8.786c-0.782,2.171-2.64,6.713-6.156,6.416c-3.52-0.296-9.479-3.455-6.646-51.724c0,0,1.272-5.626-8.207-8.884c0,0-7.916-3.652-10.65,1.481c-2.736,5.132-9.577,24.875-11.079,36.905c0,0-0.009,0.306-0.122,0.407c-0.143,0.13-0.399,0.039-0.427-0.259c0,0-1.611-18.694-1.392-30.169c-0.147-6.959-7.695-8.958-7.695-8.958s-6.964-2.401-9.087,1.259c-2.491,4.294-5.131,10.735-10.628,27.615V41.367c0,0,1.027-2.813-6.375-3.924l-5.276-0.814c0,0-2.272,0.148-2.638,2.665l-0.147,43.976l0.028,2.245c-2.297,6.064-6.006,13.505-10.407,13.634c-4.563,0.359-6.104-4.925-6.969-13.867c-0.681-15.39,0.509-41.435,0.509-41.435c0.171-2.028-2.04-4.565-8.499-5.58c-6.462-1.014-6.121,3.045-6.121,3.045l-0.171,3.382c-4.931-9.301-14.282-8.963-14.282-8.963c-15.362,0-22.049,17.52-23.631,32.47c-1.201,11.354,1.19,21.139,1.19,21.139s-2.04,8.456-7.99,9.809c-5.95,1.353-7.99-10.146-8.672-17.757c-0.679-7.61,3.57-26.382,3.57-26.382s1.361-2.367,1.021-5.412c-0.509-8.456-7.819-7.61-13.261-6.257c-5.441,1.352-11.731,2.198-11.731,2.198c1.19-4.566,0.85-11.162-6.631-11.162c-7.48,0-10.03,6.088-10.368,11.162c-0.342,5.074,4.418,8.625,4.418,8.625c-3.401,17.758-17.001,36.022-17.001,36.022s0.51-44.583,0.51-47.12c0-2.537-0.85-3.214-3.57-4.228c-2.72-1.014-5.269-1.352-5.269-1.352c-6.123-1.183-5.614,3.044-5.614,3.044l-0.169,3.214c-5.27-9.641-16.829-8.794-16.829-8.794s-26.115,5.786-20.378,53.501c-1.697,4.6-4.504,10.002-8.452,10.578c-4.584,0.362-6.13-4.962-6.999-13.973c-0.683-15.506,0.51-41.749,0.51-41.749c0.171-2.044-2.048-4.6-8.536-5.623c-6.488-1.022-6.147,3.068-6.147,3.068l-0.171,3.408c-4.951-9.371-14.343-9.031-14.343-9.031c-15.427,0-22.142,17.653-23.731,32.717c-0.414,3.934-0.475,7.438-0.381,10.361l-0.093,0.15c0,0-4.964,18.749-13.339,18.335c-5.997,0.104-6.307-15.021-6.307-21.442l1.344-41.334l19.232-0.414c0,0,2.274-0.934,2.792-4.766c0.516-3.832-0.206-4.455-2.482-4.662c-2.274-0.207-19.336-1.036-19.336-1.036l0.828-18.75c0,0,0-1.554-6.824-3.315c-6.824-1.762-9.202-1.243-9.719,2.486c-0.103,2.591-0.621,18.647-0.621,18.647l-15.509-0.208c0,0-2.998,2.383-2.998,8.082c0.207,3.004,1.447,3.108,1.447,3.108l16.233,0.206l-0.207,35.636c0,0-0.826,10.67-11.787,20.199c0,0,0.924-2.556,0.414-6.629c-1.138-8.493-8.375-14.296-23.781-25.276c0,0,7.96-8.701,7.755-15.849c0.206-6.526-7.548-6.112-7.548-6.112s-4.949,0.333-8.995,3.315c-5.956,4.388-10.133,14.503-2.481,22.791c0,0-17.267,33.357-22.127,32.217c-1.964-0.312-3.205-3.729-2.895-12.431c0.31-8.702,1.034-33.357,1.034-33.357s0.931-4.972-5.997-8.391c-6.927-3.419-18.404-10.463-33.603,34.393l0.207-32.735c0,0,0.207-1.969-5.687-3.522c-5.893-1.555-7.651-0.727-7.754,1.138l-0.414,56.458c0,0-0.413,11.809,5.79,12.016c6.204,0.208,4.136,0.311,5.686,0.311c1.552,0,3.102-0.828,3.102-1.554c0-0.725,5.17-38.638,22.541-57.078c0,0,1.137-0.622,1.137,0.622c0,1.243-1.241,24.966-1.035,38.845c0.207,13.882,4.653,18.647,9.306,19.269c3.375,0.45,12.097-1.762,20.885-16.056c3.619-6.423,8.582-13.881,15.096-24.862c0,0,3.515,3.108,8.064,7.25c4.55,4.145,7.858,9.116,7.445,13.779c-0.414,4.661-1.655,9.218-7.341,9.425c-4.446,0-8.375-3.833-8.375-3.833s-2.585-2.175-4.033-2.175c-1.447,0-3.205,1.243-5.273,4.247c-2.068,3.005-1.757,4.04-1.757,4.973c0,0.932,2.171,7.457,20.265,7.562c18.094,0.103,27.813-15.021,32.777-26.83c0,0,0.724,26.622,17.887,26.622c9.341-0.142,15.43-11.11,17.888-17.402c0.206-0.53,0.356-0.981,0.485-1.398c0.505,2.037,1.474,5.493,2.731,7.77c0,0,4.353,11.246,15.195,11.417c15.964,0.171,21.769-14.91,21.769-14.91c0.171,2.045,2.477,13.632,14.087,14.91c8.263,0.91,13.314-6.907,15.54-11.49c7.559,13.377,16.55,11.549,16.55,11.549s11.644,0.713,19.248-11.881l0.475,7.129c0,0-4.753,4.277-16.634,15.446s-14.733,19.485-14.258,24c0,0-1.123,15.366,18.806,16.713c23.037-1.861,25.149-24.681,25.16-41.688c0.007-8.994-0.169-17.081-0.169-17.081c21.932-25.874,27.117-46.676,27.117-46.676s9.182-0.253,10.625-0.169c1.446,0.083,0.596,1.691,0.596,1.691s-2.465,7.948-3.145,23.845c-0.679,15.897,8.076,28.158,18.702,28.58c10.624,0.423,14.959-11.246,14.959-11.246s4.335,11.162,15.132,11.332c15.897,0.169,21.676-14.798,21.676-14.798c0.169,2.029,2.421,14.048,14.027,14.798c7.667,0.496,12.654-5.93,15.336-10.878l0.351,6.37c0,0-0.293,3.751,7.426,4.343c0,0,9.087,1.678,9.087-3.652c0-5.331,0.098-31.587,10.749-49.455c0,0,1.368-1.283,1.368,0.395c0,1.678,1.368,33.759,3.713,39.089c1.76,5.627,6.743,10.662,14.462,7.108c1.173-0.79,0.978-2.172,0.978-2.172s0.119-6.163,1.27-13.524c1.585-10.141,4.819-23.245,9.576-31.883c0.392-0.592,0.49,0,0.49,0s-0.676,12.791,0,24.283c0.897,15.283,4.537,30.318,18.761,29.81c0,0,14.95,0.395,14.95-24.283C565.234,81.888,563.084,81.394,563.084,81.394z M255.702,68.441c-0.512,23.132-9.089,30.928-13.957,30.289c-4.866-0.64-10.626-6.263-9.219-27.988c1.407-21.726,9.219-23.899,12.548-24.027C245.074,46.715,256.216,45.308,255.702,68.441z M322.917,68.603c-0.518,23.437-9.227,31.334-14.167,30.687c-4.942-0.648-10.788-6.345-9.360-28.356c1.920-21.033,10.422-23.992,13.801-24.122C313.191,46.812,323.438,45.166,322.917,68.603zM324.359,128.792c-0.301,11.840-2.170,25.367-13.307,24.238c-9.267-0.475-7.366-10.218-7.366-10.218s1.663-11.881,20.911-28.515C324.597,114.297,324.502,123.201,324.359,128.792z M440.753,69.212c-0.510,23.132-9.089,30.928-13.955,30.289c-4.868-0.640-10.628-6.263-9.221-27.988c1.407-21.726,9.221-23.899,12.550-24.027C430.127,47.486,441.267,46.080,440.753,69.212z\">");
            returnStringBuilder.Append(
                "<Path.RenderTransform><ScaleTransform ScaleX=\"" + strLogoSizeReductionRatio +
                "\" ScaleY=\"" + strLogoSizeReductionRatio +
                "\" CenterX=\"0\" CenterY=\"0\"></ScaleTransform></Path.RenderTransform></Path>");
            returnStringBuilder.Append("</Canvas>");


            // The caption block is written only for a non-null, non-empty parameter.
            if (!string.IsNullOrEmpty(lockScreenParam))
            {
                // Escaped once and reused in all five text blocks.
                var escapedParam = EscapeXamlAttribute(lockScreenParam);
                // Four DimGray copies, shifted by borderThickness up, down, left and right, draw a
                // thin outline. Margin "18,50" at scale 1 means 18 at the sides and 40*1.25 = 50
                // at the top and bottom.
                returnStringBuilder.Append("<TextBlock Grid.Row=\"1\" Text=\"" + escapedParam +
                                           "\" Foreground=\"DimGray\" FontWeight=\"Normal\" FontSize=\"" + textSize +
                                           "\" Margin=\"" + margin + "," + topRowMargin*1.25 +
                                           "\">\n<TextBlock.RenderTransform><TranslateTransform X=\"0\" Y=\"-" +
                                           borderThickness + "\" />\n</TextBlock.RenderTransform></TextBlock>");
                returnStringBuilder.Append("<TextBlock Grid.Row=\"1\" Text=\"" + escapedParam +
                                           "\" Foreground=\"DimGray\" FontWeight=\"Normal\" FontSize=\"" + textSize +
                                           "\" Margin=\"" + margin + "," + topRowMargin*1.25 +
                                           "\">\n<TextBlock.RenderTransform><TranslateTransform X=\"0\" Y=\"" +
                                           borderThickness + "\" />\n</TextBlock.RenderTransform></TextBlock>");
                returnStringBuilder.Append("<TextBlock Grid.Row=\"1\" Text=\"" + escapedParam +
                                           "\" Foreground=\"DimGray\" FontWeight=\"Normal\" FontSize=\"" + textSize +
                                           "\" Margin=\"" + margin + "," + topRowMargin*1.25 +
                                           "\">\n<TextBlock.RenderTransform><TranslateTransform Y=\"0\" X=\"-" +
                                           borderThickness + "\" />\n</TextBlock.RenderTransform></TextBlock>");
                returnStringBuilder.Append("<TextBlock Grid.Row=\"1\" Text=\"" + escapedParam +
                                           "\" Foreground=\"DimGray\" FontWeight=\"Normal\" FontSize=\"" + textSize +
                                           "\" Margin=\"" + margin + "," + topRowMargin*1.25 +
                                           "\">\n<TextBlock.RenderTransform><TranslateTransform Y=\"0\" X=\"" +
                                           borderThickness + "\" />\n</TextBlock.RenderTransform></TextBlock>");
                // The white copy comes last so it draws on top of the four gray copies.
                returnStringBuilder.Append("<TextBlock Grid.Row=\"1\" Text=\"" + escapedParam +
                                           "\" Foreground=\"White\" FontWeight=\"Normal\" FontSize=\"" + textSize +
                                           "\" Margin=\"" + margin + "," + topRowMargin*1.25 +
                                           "\"/>");
            }
            // Closes the top-left caption grid.
            returnStringBuilder.Append("</Grid>");

            // Closes the root grid.
            returnStringBuilder.Append("</Grid>");

            return returnStringBuilder.ToString();
        }
    }
}
