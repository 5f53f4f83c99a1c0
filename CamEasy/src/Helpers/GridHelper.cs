/*
 * Lets XAML give a Grid its rows and columns as one attached string, such as "Auto;2*;100" or
 * "*x3", instead of nested definition elements. Setting RowDefs or ColDefs fires a change callback
 * that rebuilds the grid's RowDefinitions or ColumnDefinitions from scratch. The string is split
 * on ';' or ',' into tokens. Each token may end in "x" plus a repeat count, and its body is
 * "auto", a star weight or a pixel size. The two callbacks share the same parsing rules and differ
 * only in which collection and which property, Height or Width, they fill.
 */
using System.Windows;
using System.Windows.Controls;

namespace CamEasy.Helpers
{

    /// <summary>
    /// Adds the ability to define rows and columns in a grid using attached properties
    /// </summary>
    public class GridHelper
    {
        /// <summary>
        /// Registered with a change callback, so every new value, null included, is applied to the
        /// grid at once. The Get and Set methods below follow the accessor naming that XAML needs
        /// for attached property syntax.
        /// </summary>
        public static readonly DependencyProperty RowDefsProperty =
            DependencyProperty.RegisterAttached("RowDefs", typeof(string), typeof(GridHelper), new UIPropertyMetadata(RowDefsChanged));

        /// <summary>
        /// Gets the row definitions.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public static string GetRowDefs(DependencyObject obj)
        {
            return (string)obj.GetValue(RowDefsProperty);
        }

        /// <summary>
        /// Sets the row definitions.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="value">The value.</param>
        public static void SetRowDefs(DependencyObject obj, string value)
        {
            obj.SetValue(RowDefsProperty, value);
        }

        /// <summary>
        /// Handle changes to the RowDefsProperty by parsing the string and applying it to the grid
        /// </summary>
        /// <param name="target">The target of the binding, this should be the grid</param>
        /// <param name="e">The arguments for the event defining the change</param>
        private static void RowDefsChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // A target that is not a Grid is ignored: the value is stored on it but changes
            // nothing.
            var grid = target as Grid;
            var rowDefStr = e.NewValue as string;

            if (grid != null)
            {
                // Clearing first makes each new value replace the previous layout rather than add
                // to it. A null value therefore leaves the grid with no explicit rows.
                grid.RowDefinitions.Clear();

                if (rowDefStr != null)
                {
                    // Both separators are accepted, so "Auto,*" and "Auto;*" give the same rows.
                    // An empty token, such as one left by a trailing separator, matches no branch
                    // below and adds nothing.
                    string[] rowDefs = rowDefStr.Split(new[] {';', ','});

                    if (rowDefs != null && rowDefs.Length > 0)
                    {
                        foreach (var s1 in rowDefs)
                        {
                            var s = s1;

                            int iCnt = 1;

                            // A token containing x in either case is a repeat: "2*x3" becomes the
                            // body "2*" with count 3 and adds three 2* rows. Only the text before
                            // the first x and the text between the first and second x are used, so
                            // "1x2x3" repeats "1" twice.
                            if (s.ToLower().Contains("x"))
                            {
                                var newString = s.Split('x', 'X');
                                s = newString[0];
                                if (newString.Length < 2)
                                {
                                    return;
                                }
                                // A count that is not an integer, such as the empty one in
                                // "autox", returns from the whole handler: later tokens are
                                // skipped, and rows added from earlier tokens stay. int.TryParse
                                // allows surrounding spaces, so "auto x 2" works. A zero or
                                // negative count adds nothing.
                                if (!int.TryParse(newString[1], out iCnt))
                                {
                                    return;
                                }
                            }

                            // Matching is case-insensitive and ignores surrounding spaces, so "
                            // AUTO " counts as auto.
                            var lowerValue = s?.ToLower().Trim();
                            for (int i = 0; i < iCnt; i++)
                            {
                                if (lowerValue == "auto")
                                {
                                    grid.RowDefinitions.Add(new RowDefinition
                                    {
                                        Height = GridLength.Auto
                                    });
                                }
                                else if (lowerValue.EndsWith("*"))
                                {
                                    // Every asterisk is removed, and a bare "*" falls back to
                                    // weight 1. For example, "0.5*" gives a 0.5 star row.
                                    var valString = lowerValue.Replace("*", "");
                                    if (string.IsNullOrEmpty(valString))
                                        valString = "1";


                                    double val;
                                    // The invariant culture makes '.' the decimal point whatever
                                    // the user's locale. A weight that does not parse, such as
                                    // "a*", adds no row.
                                    if (double.TryParse(valString, System.Globalization.NumberStyles.Any,
                                        System.Globalization.CultureInfo.InvariantCulture, out val))
                                    {
                                        grid.RowDefinitions.Add(new RowDefinition
                                        {
                                            Height = new GridLength(val, GridUnitType.Star)
                                        });
                                    }
                                }
                                else
                                {
                                    // Anything else is read as a fixed size in device-independent
                                    // pixels, so "100" gives a 100-pixel row. Text that does not
                                    // parse adds nothing.
                                    double val;
                                    if (double.TryParse(lowerValue, System.Globalization.NumberStyles.Any,
                                        System.Globalization.CultureInfo.InvariantCulture, out val))
                                    {
                                        grid.RowDefinitions.Add(new RowDefinition
                                        {
                                            Height = new GridLength(val, GridUnitType.Pixel)
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Column definitions attached property
        /// </summary>
        public static readonly DependencyProperty ColDefsProperty =
            DependencyProperty.RegisterAttached("ColDefs", typeof(string), typeof(GridHelper), new UIPropertyMetadata(ColDefsChanged));

        /// <summary>
        /// Gets the col definitions.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public static string GetColDefs(DependencyObject obj)
        {
            return (string)obj.GetValue(ColDefsProperty);
        }

        /// <summary>
        /// Sets the col definitions.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="value">The value.</param>
        public static void SetColDefs(DependencyObject obj, string value)
        {
            obj.SetValue(ColDefsProperty, value);
        }

        /// <summary>
        /// Handle changes to the ColDefsProperty by parsing the string and applying it to the grid
        /// correctly
        /// </summary>
        /// <param name="target">The target of the binding, this should be the grid</param>
        /// <param name="e">The arguments for the event defining the change</param>
        private static void ColDefsChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // Uses the same token syntax and edge cases as RowDefsChanged, applied to
            // ColumnDefinitions and their Width.
            var grid = target as Grid;
            var colDefStr = e.NewValue as string;
            if (grid != null)
            {
                // A null ColDefs value therefore removes all explicit columns.
                grid.ColumnDefinitions.Clear();

                if (colDefStr != null)
                {
                    string[] ary = colDefStr.Split(new[] {';', ','});
                    if (ary != null && ary.Length > 0)
                    {
                        foreach (var s1 in ary)
                        {
                            var s = s1;
                            int iCnt = 1;
                            if (s.ToLower().Contains("x"))
                            {
                                var newString = s.Split('x', 'X');
                                s = newString[0];
                                if (newString.Length < 2)
                                {
                                    return;
                                }
                                if (!int.TryParse(newString[1], out iCnt))
                                {
                                    return;
                                }
                            }

                            var lowerValue = s?.ToLower().Trim();
                            for (int i = 0; i < iCnt; i++)
                            {
                                if (lowerValue == "auto")
                                {
                                    grid.ColumnDefinitions.Add(new ColumnDefinition
                                    {
                                        Width = GridLength.Auto
                                    });
                                }
                                else if (lowerValue.EndsWith("*"))
                                {
                                    var valString = lowerValue.Replace("*", "");
                                    if (string.IsNullOrEmpty(valString))
                                        valString = "1";
                                    double val;
                                    if (double.TryParse(valString, System.Globalization.NumberStyles.Any,
                                        System.Globalization.CultureInfo.InvariantCulture, out val))
                                    {
                                        grid.ColumnDefinitions.Add(new ColumnDefinition
                                        {
                                            Width = new GridLength(val, GridUnitType.Star)
                                        });
                                    }
                                }
                                else
                                {
                                    double val;
                                    if (double.TryParse(lowerValue, System.Globalization.NumberStyles.Any,
                                        System.Globalization.CultureInfo.InvariantCulture, out val))
                                    {
                                        grid.ColumnDefinitions.Add(new ColumnDefinition
                                        {
                                            Width = new GridLength(val, GridUnitType.Pixel)
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
