/*
 * Base of the controllers that start a WPF application. Initialize registers the components,
 * runs OnInitialize, and then opens the shell and keeps it in Shell. A registration replaces any
 * earlier one for the same service, so a derived controller can map a service its base already
 * mapped. RegisterComponent<T>(instance) keeps one ready instance, RegisterLazyComponent builds
 * one instance on first request, and RegisterComponent<T, TImplement>() builds a new one on every
 * request.
 */
using System.Windows;
using MELDADEX.Framework.MVVM;

namespace MELDADEX.Framework.UI.MVVM
{
    public abstract class UIControllerBase
    {
        public DependencyObject Shell { get; private set; }

        protected ServiceProvider ServiceProvider => ServiceProvider.Instance;

        public void Initialize()
        {
            RegisterComponents();
            OnInitialize();
            Shell = OpenShell();
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void RegisterComponents()
        {
        }

        protected abstract DependencyObject OpenShell();

        protected void RegisterComponent<T>(T component)
        {
            ServiceProvider.UnRegisterService(typeof(T));
            ServiceProvider.RegisterSingleton<T>(component);
        }

        protected void RegisterComponent<T, TImplement>() where TImplement : class, T
        {
            ServiceProvider.UnRegisterService(typeof(T));
            ServiceProvider.RegisterScoped<T, TImplement>();
        }

        protected void RegisterLazyComponent<T, TImplement>() where TImplement : class, T
        {
            ServiceProvider.UnRegisterService(typeof(T));
            ServiceProvider.RegisterSingleton<T, TImplement>();
        }
    }
}
