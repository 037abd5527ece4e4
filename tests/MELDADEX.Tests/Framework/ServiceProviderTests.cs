/*
 * Checks ServiceProvider lifetimes on its shared Instance. A registered object acts as a
 * singleton, a singleton type is built once on first request, and a scoped type is built anew on
 * each GetService, with its constructor arguments resolved from the registrations. Registrations
 * are removed in finally because Instance outlives the test.
 */
using MELDADEX.Framework.MVVM;
using Xunit;

namespace MELDADEX.Tests.Framework
{
    public class ServiceProviderTests
    {
        public interface ISettings { }
        public class Settings : ISettings { }
        public interface IClock { }
        public class Clock : IClock
        {
            /// <summary>
            /// Static count of Clock constructions, used to show when and how often the singleton
            /// is built.
            /// </summary>
            public static int Built;
            public Clock() { Built++; }
        }
        public interface IJob { }
        public class Job : IJob
        {
            public Job(ISettings settings, IClock clock) { Settings = settings; Clock = clock; }
            public ISettings Settings { get; }
            public IClock Clock { get; }
        }

        [Fact]
        public void Singleton_lazy_and_per_request_lifetimes()
        {
            var provider = ServiceProvider.Instance;
            var settings = new Settings();
            try
            {
                provider.RegisterSingleton<ISettings>(settings);
                provider.RegisterSingleton<ISettings>(new Settings());   // first registration wins
                provider.RegisterSingleton<IClock, Clock>();
                provider.RegisterScoped<IJob, Job>();
                // Registering a type builds nothing yet.
                Assert.Equal(0, Clock.Built);

                var first = (Job)provider.GetService<IJob>();
                var second = (Job)provider.GetService<IJob>();

                Assert.NotSame(first, second);
                Assert.Same(settings, first.Settings);
                // Both jobs receive the one Clock, the same one a direct request returns, and it
                // is built only once.
                Assert.Same(first.Clock, second.Clock);
                Assert.Same(first.Clock, provider.GetService<IClock>());
                Assert.Equal(1, Clock.Built);
            }
            finally
            {
                provider.UnregisterService<ISettings>();
                provider.UnregisterService<IClock>();
                provider.UnregisterService<IJob>();
            }
        }
    }
}
