namespace LorvaNo.Tools.DataLogger.ToolSuite.UserControls
    {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

	/// <summary>
	/// This class mimics the functionality based on
	/// http://www.codeproject.com/Articles/37236/DataGrid-Combobox-column-tips
	/// </summary>
    public class DataGridComboBoxEnhanced : DataGridComboBoxColumn
        {
		/// <summary>
		/// Generate a single editing element for a given model. This method can work 
		/// in conjunction with PrepareCellForEdit to properly setup your control when 
		/// editing begins.
		/// </summary>
		/// <param name="cell">A reference to the instance of the column for which the editing element is required.</param>
		/// <param name="dataItem">The data item to bind to.</param>
		/// <returns>A FrameworkElement that is bound to the data item.</returns>
        protected override FrameworkElement GenerateEditingElement( DataGridCell cell, object dataItem )
            {
            // The base class builds the ComboBox first, so the ItemsSource binding must be copied
            // after this call.
            FrameworkElement element = base.GenerateEditingElement( cell, dataItem );
            CopyItemsSource( element );
            return element;
            } // GenerateEditingElement

		/// <summary>
		/// Create a new FrameworkElement based on the given model. 
		/// This method should be overriden to create read-only cells for a given column.
		/// </summary>
		/// <param name="cell">A reference to the instance of the column for which the element is needed.</param>
		/// <param name="dataItem">The object on which to bind the column element.</param>
		/// <returns> A FrameworkElement bound to the supplied data context.</returns>
        protected override FrameworkElement GenerateElement( DataGridCell cell, object dataItem )
            {
            FrameworkElement element = base.GenerateElement( cell, dataItem );
            CopyItemsSource( element );
            return element;
            } // GenerateElement

		/// <summary>
		/// Copy the items to the element.
		/// </summary>
		/// <param name="element">The element to which we will copy the items.</param>
        private void CopyItemsSource( FrameworkElement element )
            {
            // Reuses the binding attached to this column under ComboBox.ItemsSourceProperty. A
            // path-based Binding set on the cell's element resolves against that element's
            // DataContext, the row item, so each row can get its own list. Both display and
            // editing elements receive it. A column whose items source is no binding has nothing to
            // copy; the base class has already given the element that source.
            BindingBase binding = BindingOperations.GetBindingBase( this, ComboBox.ItemsSourceProperty );
            if ( binding != null )
                BindingOperations.SetBinding( element, ComboBox.ItemsSourceProperty, binding );
            } // CopyItemsSource
        } // class DataGridComboBoxEnhanced
    } // namespace
