/*
 * Tests MeldadexLicenseService with a test adapter whose Online, Result and LocalLicense settings
 * the tests change between runs. Each Start builds a new service over the same folder, as one
 * application run would. Notices, status lines, dialog openings and the exit code are captured
 * through the constructor callbacks instead of reaching a user or ending the process. The tests
 * cover grace counted from an earlier passing check, refusal without one or after grace ends, and
 * how transient and fatal results change grace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MELDADEX.Licensing;
using Xunit;

namespace MELDADEX.Tests.Licensing
{
    public class MeldadexLicenseServiceTests : IDisposable
    {
        // A rooted app code replaces the CommonApplicationData part of the licence folder
        // (Path.Combine keeps a rooted argument), so the grace file goes to a temp folder.
        private readonly string folder = Path.Combine(Path.GetTempPath(), "meldadex-licensing-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One adapter for the whole test, so a setting changed before a later Start carries into
        /// that run.
        /// </summary>
        private readonly TestLicenseAdapter adapter = new TestLicenseAdapter();
        private readonly List<string> notices = new List<string>();
        private readonly List<string> statuses = new List<string>();
        private int dialogs;
        private int? exitCode;

        public void Dispose()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        /// <summary>One run of the application: a new engine over the same licence folder.</summary>
        private MeldadexLicenseService Start(double graceMinutes = 14 * 24 * 60)
        {
            // The notice callback records the message, a => a() runs dispatched actions inline on
            // the calling thread, and the exit callback stores the code.
            var service = new MeldadexLicenseService(adapter, new TestLicenseMessages(), (m, e) => { }, (m, e) => { },
                (message, caption, level) => notices.Add(message), a => a(), code => exitCode = code);
            // The default grace is 14 * 24 * 60 = 20160 minutes, which is fourteen days.
            service.Initialize("api", "shared", "rmhcc", "mutex", folder, string.Empty,
                new GraceConfiguration { WatchDogInterval = 1, GraceHeartbeat = 1, GracePeriodMinutes = graceMinutes });
            return service;
        }

        private bool Validate(MeldadexLicenseService service)
        {
            return service.ValidateLicense(() => dialogs++, statuses.Add);
        }

        [Fact]
        public void Offline_start_runs_in_grace_counted_from_the_last_passing_check_of_an_earlier_run()
        {
            var first = Start();
            Assert.True(Validate(first));
            // Records the last passing check in the folder so the next run can count grace from
            // it.
            first.UpdateGraceOnExitSafe();

            adapter.Online = false;
            var second = Start();

            Assert.True(Validate(second));
            Assert.StartsWith("Remaining time to use MELDADEX:", statuses[statuses.Count - 1]);
            var remaining = second.GetGracePeriodRemainingTime().Value;
            // Up to a minute may have passed since that check, hence the range just below fourteen
            // days.
            Assert.InRange(remaining, TimeSpan.FromDays(14) - TimeSpan.FromMinutes(1), TimeSpan.FromDays(14));
        }

        [Fact]
        public void Offline_start_without_any_passing_check_is_refused()
        {
            adapter.Online = false;
            var service = Start();

            Assert.False(Validate(service));
            // The offline run with no earlier pass raises one notice and leaves no grace time.
            Assert.Equal(new[] { "not initialized" }, notices);
            Assert.Null(service.GetGracePeriodRemainingTime());
        }

        [Fact]
        public async Task After_the_grace_period_start_is_refused_and_the_background_check_exits()
        {
            // 0.001 minutes is 60 ms, so the 200 ms sleep below lets the grace run out.
            var first = Start(graceMinutes: 0.001);
            Assert.True(Validate(first));
            first.UpdateGraceOnExitSafe();
            Thread.Sleep(200);

            adapter.Online = false;
            var second = Start(graceMinutes: 0.001);

            Assert.False(Validate(second));
            var check = Task.Run(() => second.StartupConnectivity(statuses.Add));
            // The check must end on its own within 10 seconds, reporting exit code 1 through the
            // callback.
            Assert.Same(check, await Task.WhenAny(check, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.Equal(1, exitCode);
            Assert.Equal(new[] { "start expired" }, notices);
        }

        [Fact]
        public void A_transient_result_runs_in_grace_but_a_fatal_one_refuses_and_ends_the_grace()
        {
            var service = Start();
            Assert.True(Validate(service));

            adapter.Result = LicenseCheckResult.Transient("Network error - running in grace period");
            Assert.True(Validate(service));

            // A fatal result refuses, raises one notice and opens the licence dialog once.
            adapter.Result = LicenseCheckResult.Fatal("License is disabled", isFloatingLicense: false);
            Assert.False(Validate(service));
            Assert.Equal(new[] { "License is disabled" }, notices);
            Assert.Equal(1, dialogs);

            adapter.Result = LicenseCheckResult.Transient("Network error - running in grace period");
            // After the fatal result grace is gone, so even a transient result now fails.
            Assert.False(Validate(service));
            Assert.Null(service.GetGracePeriodRemainingTime());
        }

        // The LicenseSpring stand-in finds no local licence: validation fails, grace or not.
        [Fact]
        public void Without_a_local_licence_validation_fails_and_offers_the_licence_dialog()
        {
            var service = Start();
            Assert.True(Validate(service));

            adapter.LocalLicense = false;

            Assert.False(Validate(service));
            Assert.Equal(1, dialogs);
        }
    }
}
