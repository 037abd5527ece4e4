/*
 * Activates views. ActiveView reads the view's [ViewModel] attribute, gets that view model from
 * the ServiceProvider, makes it the view's DataContext and calls SetView; a view without the
 * attribute keeps the DataContext it inherits. The view is then put into a region:
 *  - a region is an element of a XAML view marked with ViewManager.RegionName="...": a
 *    ContentControl or Decorator shows one view at a time, an ItemsControl (a TabControl) or a
 *    Panel collects them;
 *  - the region is the one named in the call, else the one the view names with
 *    ViewManager.TargetRegion="..." on its root element, else, for a TabItem, the TabControl
 *    region marked last;
 *  - a view whose region is not marked yet waits and is put in when the region appears;
 *  - a Window is not put in a region but shown.
 * ViewManager.RegionContext on a region element is handed to the RegionContext of the view models
 * of the views in that region. ActiveView with parameters passes them to an IDialogViewModel and
 * shows a Window view modally, returning its DialogResult. AttachViewModel alone binds a view that
 * a caller hosts itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MELDADEX.Framework.MVVM.Attributes;
using MELDADEX.Framework.MVVM.Enumerations;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Framework.MVVM.Managers
{
    public static class ViewManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(ViewManager), new PropertyMetadata(null, OnRegionNamePropertyChanged));
        public static readonly DependencyProperty RegionContextProperty = DependencyProperty.RegisterAttached("RegionContext", typeof(object), typeof(ViewManager), new PropertyMetadata(null, OnRegionContextPropertyChanged));
        public static readonly DependencyProperty TargetRegionProperty = DependencyProperty.RegisterAttached("TargetRegion", typeof(string), typeof(ViewManager), new PropertyMetadata(null));

        private static readonly Dictionary<string, FrameworkElement> regions = new Dictionary<string, FrameworkElement>();
        private static readonly List<string> regionOrder = new List<string>();
        private static readonly Dictionary<string, List<IView>> waitingViews = new Dictionary<string, List<IView>>();

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);
        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        public static object GetRegionContext(DependencyObject obj) => obj.GetValue(RegionContextProperty);
        public static void SetRegionContext(DependencyObject obj, object value) => obj.SetValue(RegionContextProperty, value);

        public static string GetTargetRegion(DependencyObject obj) => (string)obj.GetValue(TargetRegionProperty);
        public static void SetTargetRegion(DependencyObject obj, string value) => obj.SetValue(TargetRegionProperty, value);

        public static void ActiveView(IView view)
        {
            ActiveView(view, (string)null);
        }

        public static void ActiveView(IView view, string regionName)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            AttachViewModel(view);
            if (view is Window window)
            {
                window.Show();
                window.Activate();
                return;
            }

            string name = regionName ?? GetTargetRegion((DependencyObject)view);
            if (name == null && view is TabItem)
            {
                name = regionOrder.LastOrDefault(o => regions[o] is TabControl);
            }

            if (name == null)
            {
                throw new InvalidOperationException($"No region for the view {view.GetType().FullName}: name one in the call or set ViewManager.TargetRegion on the view.");
            }

            if (regions.TryGetValue(name, out var host))
            {
                Put(host, view);
                return;
            }

            if (!waitingViews.TryGetValue(name, out var waiting))
            {
                waiting = new List<IView>();
                waitingViews.Add(name, waiting);
            }

            waiting.Remove(view);
            waiting.Add(view);
        }

        public static bool? ActiveView(IView view, params object[] parameters)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            var viewModel = AttachViewModel(view);
            (viewModel as IDialogViewModel)?.AssignDialogParameters(parameters);
            if (!(view is Window window))
            {
                ActiveView(view, (string)null);
                return null;
            }

            var dialogViewModel = viewModel as DialogViewModelBase;
            if (dialogViewModel != null && dialogViewModel.IsDeactivated)
            {
                return false;
            }

            var owner = Application.Current?.MainWindow;
            if (owner != null && !ReferenceEquals(owner, window) && owner.IsVisible)
            {
                window.Owner = owner;
            }

            if (dialogViewModel != null)
            {
                dialogViewModel.IsShownAsDialog = true;
            }

            try
            {
                return window.ShowDialog();
            }
            finally
            {
                if (dialogViewModel != null)
                {
                    dialogViewModel.IsShownAsDialog = false;
                }
            }
        }

        public static IViewModel AttachViewModel(IView view)
        {
            var attribute = view.GetType().GetCustomAttribute<ViewModelAttribute>(true);
            if (attribute == null)
            {
                return null;
            }

            var viewModel = ServiceProvider.Instance.GetService(attribute.ViewModelType);
            if (!ReferenceEquals(view.DataContext, viewModel))
            {
                view.DataContext = viewModel;
            }

            var model = viewModel as IViewModel;
            model?.SetView(view);
            return model;
        }

        private static RegionKind GetRegionKind(FrameworkElement host)
        {
            if (host is ItemsControl)
            {
                return RegionKind.Items;
            }

            if (host is Panel)
            {
                return RegionKind.Panel;
            }

            if (host is ContentControl || host is Decorator)
            {
                return RegionKind.Content;
            }

            throw new InvalidOperationException($"{host.GetType().FullName} cannot hold views: a region must be a ContentControl, Decorator, ItemsControl or Panel.");
        }

        private static void Put(FrameworkElement host, IView view)
        {
            switch (GetRegionKind(host))
            {
                case RegionKind.Items:
                    var items = (ItemsControl)host;
                    if (!items.Items.Contains(view))
                    {
                        items.Items.Add(view);
                    }
                    else if (items is Selector selector)
                    {
                        selector.SelectedItem = view;
                    }

                    break;
                case RegionKind.Panel:
                    var panel = (Panel)host;
                    if (!panel.Children.Contains((UIElement)view))
                    {
                        panel.Children.Add((UIElement)view);
                    }

                    break;
                default:
                    if (host is ContentControl content)
                    {
                        content.Content = view;
                    }
                    else
                    {
                        ((Decorator)host).Child = (UIElement)view;
                    }

                    break;
            }

            var regionContext = GetRegionContext(host);
            if (regionContext != null)
            {
                SetViewRegionContext(view, regionContext);
            }
        }

        private static IEnumerable<object> GetViews(FrameworkElement host)
        {
            switch (GetRegionKind(host))
            {
                case RegionKind.Items:
                    return ((ItemsControl)host).Items.Cast<object>().ToList();
                case RegionKind.Panel:
                    return ((Panel)host).Children.Cast<object>().ToList();
                default:
                    return new[] { host is ContentControl content ? content.Content : ((Decorator)host).Child };
            }
        }

        /// <summary>
        /// Only a view model bound to this very view takes the context, so a view that inherits
        /// its parent's DataContext leaves the parent's model alone.
        /// </summary>
        private static void SetViewRegionContext(object view, object regionContext)
        {
            if (view is IView iview && iview.DataContext is IViewModel viewModel && ReferenceEquals(viewModel.View, iview))
            {
                viewModel.RegionContext = regionContext;
            }
        }

        private static void OnRegionNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement host))
            {
                return;
            }

            GetRegionKind(host);
            if (e.OldValue is string oldName && regions.TryGetValue(oldName, out var oldHost) && ReferenceEquals(oldHost, host))
            {
                regions.Remove(oldName);
                regionOrder.Remove(oldName);
            }

            if (!(e.NewValue is string name) || string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            regions[name] = host;
            regionOrder.Remove(name);
            regionOrder.Add(name);
            if (waitingViews.TryGetValue(name, out var waiting))
            {
                waitingViews.Remove(name);
                foreach (var view in waiting)
                {
                    Put(host, view);
                }
            }
        }

        private static void OnRegionContextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement host) || GetRegionName(host) == null)
            {
                return;
            }

            foreach (var view in GetViews(host))
            {
                SetViewRegionContext(view, e.NewValue);
            }
        }
    }
}
