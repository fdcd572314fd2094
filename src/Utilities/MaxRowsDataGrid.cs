namespace LorvaNo.Tools.DataLogger.ToolSuite.Utilities
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// A DataGrid that offers the new row only while it holds fewer than MaxRows rows.
    /// </summary>
    public class MaxRowsDataGrid : DataGrid
    {
        public static readonly DependencyProperty MaxRowsProperty = DependencyProperty.Register(
            "MaxRows", typeof(int), typeof(MaxRowsDataGrid), new PropertyMetadata(int.MaxValue, OnMaxRowsChanged));

        public int MaxRows
        {
            get { return (int)GetValue(MaxRowsProperty); }
            set { SetValue(MaxRowsProperty, value); }
        }

        private static void OnMaxRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MaxRowsDataGrid)d).QueueRowLimitCheck();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            QueueRowLimitCheck();
        }

        protected override void OnExecutedCommitEdit(ExecutedRoutedEventArgs e)
        {
            base.OnExecutedCommitEdit(e);
            QueueRowLimitCheck();
        }

        /// <summary>
        /// The new row can't be taken away while a row is being added or edited, so the check
        /// waits until the grid is idle.
        /// </summary>
        private void QueueRowLimitCheck()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(CheckRowLimit));
        }

        private void CheckRowLimit()
        {
            IEditableCollectionView view = Items;
            if (view.IsAddingNew || view.IsEditingItem)
                return;

            int rows = Items.Count - (Items.Contains(CollectionView.NewItemPlaceholder) ? 1 : 0);
            CanUserAddRows = rows < MaxRows;
        }
    }
}
