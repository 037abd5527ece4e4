/*
 * Base of the view models. SetView binds the model to its view: the view's DataContext becomes
 * this model, the event handlers are added once (OnAddEventHandlers), and every Loaded and
 * Unloaded of the view calls OnViewLoaded and OnViewUnloaded; IsFirstLoad is true during the first
 * load only. RegionContext is the value the region holding the view hands down.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using MELDADEX.Framework.MVVM;

namespace MELDADEX.Framework.UI.MVVM
{
    public abstract class ViewModelBase : IViewModel
    {
        private IView view;
        private object regionContext;
        private int loadCount;
        private bool eventHandlersAdded;

        public event PropertyChangedEventHandler PropertyChanged;

        public FrameworkElement View => view as FrameworkElement;

        IView IViewModel.View => view;

        public object RegionContext
        {
            get => regionContext;
            set
            {
                if (Equals(regionContext, value))
                {
                    return;
                }

                regionContext = value;
                OnRegionContextChanged(value);
                OnPropertyChanged(nameof(RegionContext));
            }
        }

        protected ServiceProvider ServiceProvider => ServiceProvider.Instance;

        public void SetView(IView view)
        {
            if (ReferenceEquals(this.view, view))
            {
                return;
            }

            if (this.view != null)
            {
                this.view.Loaded -= View_Loaded;
                if (this.view is FrameworkElement oldElement)
                {
                    oldElement.Unloaded -= View_Unloaded;
                }
            }

            this.view = view;
            loadCount = 0;
            if (view == null)
            {
                return;
            }

            if (!ReferenceEquals(view.DataContext, this))
            {
                view.DataContext = this;
            }

            view.Loaded += View_Loaded;
            if (view is FrameworkElement element)
            {
                element.Unloaded += View_Unloaded;
            }

            if (!eventHandlersAdded)
            {
                eventHandlersAdded = true;
                OnAddEventHandlers();
            }
        }

        protected bool IsFirstLoad()
        {
            return loadCount == 1;
        }

        protected virtual void OnAddEventHandlers()
        {
        }

        protected virtual void OnViewLoaded()
        {
        }

        protected virtual void OnViewUnloaded()
        {
        }

        protected virtual void OnRegionContextChanged(object value)
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// An override's parameter list replaces the base one for its callers, so in a class whose
        /// override of OnPropertyChanged(string) gives no default name, a setter's
        /// OnPropertyChanged() lands here: it announces the calling property, then any names given.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null, params string[] otherPropertyNames)
        {
            OnPropertyChanged(propertyName);
            foreach (var name in otherPropertyNames)
            {
                OnPropertyChanged(name);
            }
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            loadCount++;
            OnViewLoaded();
        }

        private void View_Unloaded(object sender, RoutedEventArgs e)
        {
            OnViewUnloaded();
        }
    }
}
