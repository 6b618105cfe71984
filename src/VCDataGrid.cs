using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Siemens.VirtualPlatform.Middleware.VMxIOSimulationViewlet
{
    /// <summary>
    /// Data grid that sizes itself once to its content when first loaded, starting no narrower than
    /// MinWidth.
    /// </summary>
    public class VCDataGrid : DataGrid
    {
        private readonly DependencyPropertyDescriptor _columnWidthPropertyDescriptor;

        public VCDataGrid()
        {
            _columnWidthPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(DataGridColumn.WidthProperty, typeof(DataGridColumn));
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Handle grid loaded event to the grid
            Loaded += OnLoaded;

            base.OnInitialized(e);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Size once only: a later load, such as the grid shown again, keeps the width.
            Loaded -= OnLoaded;

            // Check minimum width of grid.
            if (MinWidth > 0)
            {
                // Pinning Width to MinWidth first and then releasing it to NaN makes the auto-size
                // pass start from the minimum instead of any earlier width.
                Width = MinWidth;
            }

            // Re-enable grid's auto-sizing functionality.
            Width = double.NaN;

            // Refresh layout. (causing grid to size itself.)
            UpdateLayout();
        }
    }
}
