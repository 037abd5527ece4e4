/*
 * Names the view model of a view. ViewManager reads it when the view is activated and asks the
 * ServiceProvider for that type.
 */
using System;

namespace MELDADEX.Framework.MVVM.Attributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class ViewModelAttribute : Attribute
    {
        public ViewModelAttribute(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; }
    }
}
