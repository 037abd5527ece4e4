/*
 * Grid that lays out its children as a two-column form. Each child not marked IsHeader gets a
 * generated Label in column 0 showing the child's attached Header, and the child goes into column
 * 1 of the same row. OnVisualChildrenChanged creates and removes these labels and assigns rows.
 * MeasureOverride builds the two columns and one row per pair. ArrangeOverride ties each row's
 * height to the content child's RowHeight. The labels dictionary records which label belongs to
 * which child, and its count gives the next free row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MELDADEX.Framework.UI.Controls
{
    [StyleTypedProperty(Property = "HeaderStyle",  StyleTargetType = typeof(Label))]
    public class FormControl : Grid
    {
        /// <summary>
        /// The default of 2* for the header against 3* for content gives the labels two fifths of
        /// the width.
        /// </summary>
        public static readonly DependencyProperty HeaderWidthProperty = DependencyProperty.Register("HeaderWidth", typeof(GridLength), typeof(FormControl), new PropertyMetadata(new GridLength(2, GridUnitType.Star)));
        public static readonly DependencyProperty ContentWidthProperty = DependencyProperty.Register("ContentWidth", typeof(GridLength), typeof(FormControl), new PropertyMetadata(new GridLength(3, GridUnitType.Star)));
        /// <summary>
        /// When not blank, the column joins a shared size group so labels line up across several
        /// forms; this needs Grid.IsSharedSizeScope on a common ancestor.
        /// </summary>
        public static readonly DependencyProperty HeaderSizeGroupProperty = DependencyProperty.Register("HeaderSizeGroup", typeof(string), typeof(FormControl), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ContentSizeGroupProperty = DependencyProperty.Register("ContentSizeGroup", typeof(string), typeof(FormControl), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty HeaderStyleProperty = DependencyProperty.Register("HeaderStyle", typeof(Style), typeof(FormControl), new PropertyMetadata());
        /// <summary>
        /// Attached to content children; the generated label binds to it, so changing it updates
        /// the caption.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.RegisterAttached("Header", typeof(string), typeof(FormControl));
        /// <summary>
        /// Marks the generated labels so the child-change and arrange logic skip them; setting it
        /// on a child before adding it keeps that child from getting a label.
        /// </summary>
        public static readonly DependencyProperty IsHeaderProperty = DependencyProperty.RegisterAttached("IsHeader", typeof(bool), typeof(FormControl), new PropertyMetadata(false));
        /// <summary>
        /// Attached to each content child, default 1*; ArrangeOverride binds the child's row height
        /// to it.
        /// </summary>
        public static readonly DependencyProperty RowHeightProperty = DependencyProperty.RegisterAttached("RowHeight", typeof(GridLength), typeof(FormControl), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));

        /// <summary>
        /// Maps each content child to its label; the count at the time of an add gives the new
        /// pair's row.
        /// </summary>
        private Dictionary<UIElement, Label> labels = new Dictionary<UIElement, Label>();

        public GridLength HeaderWidth { get => (GridLength)GetValue(HeaderWidthProperty); set => SetValue(HeaderWidthProperty, value); }
        public GridLength ContentWidth { get => (GridLength)GetValue(ContentWidthProperty); set => SetValue(ContentWidthProperty, value); }
        public string HeaderSizeGroup { get => (string)GetValue(HeaderSizeGroupProperty); set => SetValue(HeaderSizeGroupProperty, value); }
        public string ContentSizeGroup { get => (string)GetValue(ContentSizeGroupProperty); set => SetValue(ContentSizeGroupProperty, value); }
        public Style HeaderStyle { get => (Style)GetValue(HeaderStyleProperty); set => SetValue(HeaderStyleProperty, value); }

        static FormControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FormControl), new FrameworkPropertyMetadata(typeof(FormControl)));
        }

        #region Property Methods

        public static string GetHeader(DependencyObject obj)
        {
            return (string)obj.GetValue(HeaderProperty);
        }

        public static void SetHeader(DependencyObject obj, string value)
        {
            obj.SetValue(HeaderProperty, value);
        }

        public static bool GetIsHeader(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsHeaderProperty);
        }

        public static void SetIsHeader(DependencyObject obj, bool value)
        {
            obj.SetValue(IsHeaderProperty, value);
        }

        public static GridLength GetRowHeight(DependencyObject obj)
        {
            return (GridLength)obj.GetValue(RowHeightProperty);
        }

        public static void SetRowHeight(DependencyObject obj, GridLength value)
        {
            obj.SetValue(RowHeightProperty, value);
        }

        #endregion Property Methods

        #region Methods

        protected override Size MeasureOverride(Size constraint)
        {
            // Columns are built from the width and group properties as they are at this point;
            // later changes to those properties are not picked up while two columns exist.
            if (ColumnDefinitions.Count != 2)
            {
                ColumnDefinitions.Clear();
                var colDef1 = new ColumnDefinition() { Width = HeaderWidth };
                if (!string.IsNullOrWhiteSpace(HeaderSizeGroup))
                {
                    colDef1.SharedSizeGroup = HeaderSizeGroup;
                }
                ColumnDefinitions.Add(colDef1);
                colDef1 = new ColumnDefinition() { Width = ContentWidth };
                if (!string.IsNullOrWhiteSpace(ContentSizeGroup))
                {
                    colDef1.SharedSizeGroup = ContentSizeGroup;
                }
                ColumnDefinitions.Add(colDef1);
            }
            // Children include both labels and content, so the pair count is rounded up: 3 fields
            // with their labels are 6 children and 3 rows, and 5 children also give 3.
            int count = (Children.Count + 1)/2;
            // Rows are recreated only when the count differs, which drops their height bindings;
            // ArrangeOverride then sets them again.
            if (RowDefinitions.Count != count)
            {
                RowDefinitions.Clear();
                for (int i = 0; i < count; i++)
                {
                    var rowDef1 = new RowDefinition();
                    RowDefinitions.Add(rowDef1);
                }
            }
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            foreach (UIElement child in Children)
            {
                if (!GetIsHeader(child))
                {
                    // Binds rather than copies the value, so changing a child's RowHeight resizes
                    // its row; GetRow returns the row assigned in OnVisualChildrenChanged, and
                    // headers are skipped so only the content child drives the row.
                    RowDefinitions[GetRow(child)].SetBinding(RowDefinition.HeightProperty,
                        new Binding { Source = child, Path = new PropertyPath(RowHeightProperty) });
                }
            }

            return base.ArrangeOverride(arrangeSize);
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            // Header children, including the labels created here, are skipped, so adding the label
            // below does not create a label for the label.
            if (visualAdded is UIElement element && !GetIsHeader(element))
            {
                var label = CreateLabel(element);
                // With two fields already present, labels.Count is 2, so the third field and its
                // label both go to row 2.
                SetRow(label, labels.Count);
                SetColumn(label, 0);
                SetRow(element, labels.Count);
                SetColumn(element, 1);
                labels.Add(element, label);
                Children.Add(label);
            }

            var elementRemoved = visualRemoved as UIElement;
            // Removing the label below runs this method again, but the label is a header and not a
            // key, so that second call changes nothing.
            if (visualRemoved != null && visualRemoved is UIElement && !GetIsHeader(visualRemoved) && labels.ContainsKey(elementRemoved))
            {
                var label = labels[elementRemoved];
                labels.Remove(elementRemoved);
                Children.Remove(label);
                int rowIndex = 0;
                // After a removal, the remaining pairs are renumbered from 0 in the dictionary's
                // enumeration order to close the gap.
                foreach (var cur in labels)
                {
                    SetRow(cur.Key, rowIndex);
                    SetRow(cur.Value, rowIndex);
                    rowIndex++;
                }
            }
        }

        #endregion Methods

        private Label CreateLabel(DependencyObject visualAdded)
        {
            var lab = new Label();
            // HeaderStyle is applied only when the label is created, so later style changes do not
            // reach existing labels.
            if (HeaderStyle != null)
            {
                lab.Style = HeaderStyle;
            }
            lab.SetBinding(ContentControl.ContentProperty, new Binding { Source = visualAdded, Path = new PropertyPath(FormControl.HeaderProperty) });
            // The label follows its child's visibility, so hiding a field also hides its caption.
            lab.SetBinding(VisibilityProperty, new Binding { Source = visualAdded, Path = new PropertyPath(VisibilityProperty) });
            // Must be set before the label is added to Children; otherwise OnVisualChildrenChanged
            // would give the label a label of its own.
            SetIsHeader(lab, true);

            return lab;
        }
    }
}
