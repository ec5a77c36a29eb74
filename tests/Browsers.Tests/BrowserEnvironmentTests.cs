/*
 * Tests that the factory's environment follows Config.EdgeChromiumEnabled, and how the Edge
 * environment turns errors into restart requests or error events. The restart budget is static
 * state shared by all environments, so every step that spends restarts runs in one test, in a
 * fixed order. That order is a certificate error, one real failed Initialize, two more
 * initialization errors, then one error past the budget.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Browsers;
using Browsers.Exceptions;
using Dazzle;
using Xunit;
using BrowserInitializationException = Browsers.Exceptions.BrowserInitializationException;

namespace Lanrora.Browsers.Tests
{
    /// <summary>
    /// The restart counter of the Edge environment is static, so every test that spends restarts
    /// stays in InitializationErrorsAskForThreeRestartsThenRaiseTheError.
    /// </summary>
    public class BrowserEnvironmentTests
    {
        private readonly GALRETIABrowserFactory _factory = new GALRETIABrowserFactory();

        /// <summary>
        /// Builds a certificate error. The restart test checks that the raised event carries this
        /// exact instance.
        /// </summary>
        private static BrowserCertificateException CertificateError()
        {
            return new BrowserCertificateException("SSL Certificate Error: CommonNameIsIncorrect", "https://portal.example.com/", "CommonNameIsIncorrect");
        }

        /// <summary>
        /// Subscribes to both events and returns lists that fill as the events fire, so a test can
        /// count errors and restart requests after calling into the environment.
        /// </summary>
        private static (List<BrowserErrorEventArgs> errors, List<BrowserRestartRequestedEventArgs> restarts) Record(IBrowserEnvironment environment)
        {
            var errors = new List<BrowserErrorEventArgs>();
            var restarts = new List<BrowserRestartRequestedEventArgs>();
            environment.OnBrowserError += (s, e) => errors.Add(e);
            environment.OnBrowserRestartRequested += (s, e) => restarts.Add(e);
            return (errors, restarts);
        }

        [Fact]
        public void EnvironmentFollowsTheEdgeChromiumSetting()
        {
            IBrowserEnvironment legacy;
            try
            {
                // The setting is restored in the finally block straight after the environment is
                // created, so later tests stay on the Edge path while this one keeps its legacy
                // environment.
                Config.EdgeChromiumEnabled = false;
                legacy = _factory.GetBrowserEnvironment();
            }
            finally
            {
                Config.EdgeChromiumEnabled = true;
            }
            var legacyEvents = Record(legacy);
            legacy.HandleBrowserError(CertificateError());
            // For the same certificate error, the legacy environment raises no error event and
            // reports null process infos, while the Edge environment raises exactly one error.
            Assert.Empty(legacyEvents.errors);
            Assert.Null(legacy.GetProcessInfos());

            var edge = _factory.GetBrowserEnvironment();
            var edgeEvents = Record(edge);
            edge.HandleBrowserError(CertificateError());
            Assert.Single(edgeEvents.errors);
        }

        [Fact]
        public async Task InitializationErrorsAskForThreeRestartsThenRaiseTheError()
        {
            // A certificate error is raised at once and spends no restart; a later error on the
            // same environment is dropped.
            var certified = _factory.GetBrowserEnvironment();
            var certifiedEvents = Record(certified);
            var certificateError = CertificateError();
            certified.HandleBrowserError(certificateError);
            certified.HandleBrowserError(new BrowserInitializationException("dropped"));
            var sslError = Assert.Single(certifiedEvents.errors);
            Assert.True(sslError.IsSSLError);
            Assert.False(sslError.IsInitializationError);
            Assert.Same(certificateError, sslError.Error);
            Assert.Empty(certifiedEvents.restarts);

            // Without the WebView2 runtime, Initialize fails inside WebView2: first restart.
            var started = _factory.GetBrowserEnvironment();
            var firstRestart = new TaskCompletionSource<BrowserRestartRequestedEventArgs>();
            started.OnBrowserRestartRequested += (s, e) => firstRestart.TrySetResult(e);
            var previousContext = SynchronizationContext.Current;
            // A plain SynchronizationContext is installed for Initialize, because the environment
            // reports on the context that is current when it starts. The previous context is put
            // back right after.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try
            {
                started.Initialize();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
            // The restart request arrives asynchronously, so the test waits up to 60 seconds. If
            // WhenAny returns the restart task rather than the delay, the request came in time.
            Assert.Same(firstRestart.Task, await Task.WhenAny(firstRestart.Task, Task.Delay(TimeSpan.FromSeconds(60))));
            Assert.False((await firstRestart.Task).WaitForBrowserProcessExit);

            // Second and third restarts within ten minutes.
            for (int i = 0; i < 2; i++)
            {
                var environment = _factory.GetBrowserEnvironment();
                var events = Record(environment);
                // Each new environment shares the static budget, so these two calls spend restarts
                // two and three. Each one yields a restart request and no error.
                environment.HandleBrowserError(new BrowserInitializationException("restart"));
                Assert.Single(events.restarts);
                Assert.Empty(events.errors);
            }

            // The fourth is raised to the host.
            var exhausted = _factory.GetBrowserEnvironment();
            var exhaustedEvents = Record(exhausted);
            var initializationError = new BrowserInitializationException("no more restarts");
            // With three restarts spent, this fourth initialization error is raised as an error
            // event. The event is flagged as an initialization error, not an SSL error, and
            // carries the same exception object.
            exhausted.HandleBrowserError(initializationError);
            Assert.Empty(exhaustedEvents.restarts);
            var raised = Assert.Single(exhaustedEvents.errors);
            Assert.True(raised.IsInitializationError);
            Assert.False(raised.IsSSLError);
            Assert.Same(initializationError, raised.Error);
        }
    }
}
