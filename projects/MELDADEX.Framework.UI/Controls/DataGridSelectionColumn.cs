/*
 * Check box column whose three-state header selects or clears every row and turns indeterminate
 * when a single cell is changed against it. Clicking the header flips IsSelectAll. The change
 * handler for IsSelectAll then writes the new value in one of two ways: through reflection to the
 * property named by SelectProperty on each item, or directly to the generated cell check boxes.
 * While loaded, each cell check box hooks Checked and Unchecked, which feed RefreshSelectAll.
 * Cells also bind to SelectProperty when the column has no Binding of its own.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MELDADEX.Framework.UI.Controls
{
    public class DataGridSelectionColumn : DataGridCheckBoxColumn
    {
        /// <summary>
        /// null is the indeterminate state; every change, including one to null, calls SelectAll,
        /// which ignores null.
        /// </summary>
        public static readonly DependencyProperty IsSelectAllProperty = DependencyProperty.Register(
            "IsSelectAll",
            typeof(bool?),
            typeof(DataGridSelectionColumn),
            new PropertyMetadata(false, OnIsSelectAllPropertyChanged));

        /// <summary>
        /// Name of a public property on the row items; when it is empty, the cell check boxes are
        /// set directly.
        /// </summary>
        public static readonly DependencyProperty SelectPropertyProperty = DependencyProperty.Register(
            "SelectProperty",
            typeof(string),
            typeof(DataGridSelectionColumn),
            new PropertyMetadata(string.Empty));

        #region Properties

        public string SelectProperty { get => (string)GetValue(SelectPropertyProperty); set => SetValue(SelectPropertyProperty, value); }
        public bool? IsSelectAll
        {
            get => (bool?)GetValue(IsSelectAllProperty);
            protected set => SetValue(IsSelectAllProperty, value);
        }

        #endregion Properties

        #region Constructor

        public DataGridSelectionColumn()
            : base()
        {
            this.BuildHeader();
            // Sorting is turned off because the header is a check box, not a sortable caption.
            this.CanUserSort = false;
        }

        #endregion Constructor

        #region Protected methods

        protected override System.Windows.FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // Uses the editing check box for display as well, so a cell's box can be clicked
            // without first entering edit mode.
            CheckBox control = base.GenerateEditingElement(cell, dataItem) as CheckBox;
            control.Loaded += CellCheckBox_Loaded;
            control.Unloaded += CellCheckBox_Unloaded;

            return control;
        }

        private static void OnIsSelectAllPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DataGridSelectionColumn).SelectAll();
        }

        #endregion Protected methods

        #region Private methods

        private void BuildHeader()
        {
            var header = new CheckBox
            {
                IsThreeState = true
            };
            header.Click += HeaderCheckBox_Click;
            // OneWay, so the header only displays IsSelectAll; clicks change the value through
            // HeaderCheckBox_Click instead.
            BindingOperations.SetBinding(header, CheckBox.IsCheckedProperty, new Binding("IsSelectAll") { Mode = BindingMode.OneWay, Source = this });
            this.Header = header;
        }

        private void SelectAll()
        {
            if (IsSelectAll == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(SelectProperty))
            {
                foreach (var item in DataGridOwner.Items)
                {
                    // Looked up for each item, so items of different types work, and items without
                    // the property are skipped.
                    PropertyInfo pi = item.GetType().GetProperty(SelectProperty);
                    if (pi == null) continue;
                    pi.SetValue(item, IsSelectAll.Value, null);
                }
            }
            else
            {
                // GetCellContent finds only cells that have been generated, so rows not realized
                // by virtualization are left unchanged.
                foreach (var item in DataGridOwner.Items)
                {
                    if (this.GetCellContent(item) is CheckBox cb)
                    {
                        cb.IsChecked = (IsSelectAll == true);
                    }
                }
            }
        }

        private void HeaderCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // null and false both become true and true becomes false, so a click never leaves the
            // header indeterminate.
            IsSelectAll = !IsSelectAll.GetValueOrDefault();
        }

        private void CellCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            RefreshSelectAll(false);
        }

        private void CellCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            RefreshSelectAll(true);
        }

        private void RefreshSelectAll(bool select)
        {
            // A bool is compared with a bool?: from true, unchecking one cell gives false != true,
            // so the header goes null. From null it stays null. A change that matches the header,
            // as SelectAll produces, leaves it alone.
            if (select != IsSelectAll)
            {
                IsSelectAll = null;
            }
        }


        private void CellCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            cb.Checked += CellCheckBox_Checked;
            cb.Unchecked += CellCheckBox_Unchecked;
            // An explicit Binding on the column takes precedence; without one, a two-way binding
            // to the item's SelectProperty is added, and it writes to the item on every toggle.
            if (Binding == null && !string.IsNullOrEmpty(SelectProperty))
            {
                BindingOperations.SetBinding(cb, CheckBox.IsCheckedProperty, new Binding(SelectProperty) { Mode = BindingMode.TwoWay, Source = cb.DataContext, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            }
        }

        private void CellCheckBox_Unloaded(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            // Detached on unload so removed or recycled check boxes stop driving the header;
            // Loaded attaches them again.
            cb.Checked -= CellCheckBox_Checked;
            cb.Unchecked -= CellCheckBox_Unchecked;

            if (Binding == null && !string.IsNullOrEmpty(SelectProperty))
            {
                BindingOperations.ClearBinding(cb, CheckBox.IsCheckedProperty);
            }
        }

        private void DataGridOwner_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var item in e.AddedItems)
            {
                if (this.GetCellContent(item) is CheckBox cb)
                {
                    cb.IsChecked = true;
                }
            }

            foreach (var item in e.RemovedItems)
            {
                if (this.GetCellContent(item) is CheckBox cb)
                {
                    cb.IsChecked = false;
                }
            }
        }

        #endregion Private methods
    }
}
