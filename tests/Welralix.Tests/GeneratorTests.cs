/*
 * Tests the generator from three angles: the licence state reported by GeneratorLicense and
 * GeneratorInfo, the Welralix.Olap.exe program started under mono as a child process, and
 * cancellation of a GeneratorWorker. The schema sales.xml and the executable are looked up next to
 * the test assembly. Every test instance gets its own temporary output folder, and Dispose deletes
 * that folder afterwards.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Welralix.Olap.Gui;
using Welralix.Olap.Licensing;
using Xunit;

namespace Welralix.Tests
{
    public class GeneratorTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so runs never share or collide on a
        /// folder.
        /// </summary>
        private readonly string output = Path.Combine(Path.GetTempPath(), "wlx-out-" + Guid.NewGuid().ToString("N"));
        private readonly string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sales.xml");
        private readonly string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Welralix.Olap.exe");

        public void Dispose()
        {
            if (Directory.Exists(output)) Directory.Delete(output, true);
        }

        [Fact]
        public void TheLicenceIsAnExpiredTrialThatNoKeyMakesValid()
        {
            var license = new GeneratorLicense();
            Assert.Equal(LicenseType.Trial, license.GetLicenseType());
            Assert.True(license.IsEvaluation());
            Assert.True(license.IsExpired());

            // The key is stored and read back unchanged, yet the licence still does not become
            // valid.
            license.SetActivationKey("ABCD-EFGH");
            Assert.Equal("ABCD-EFGH", license.GetActivationKey());
            Assert.False(license.IsLicenseValid());

            var info = new GeneratorInfo(sample, output);
            Assert.Equal("Лицензия: Trial, срок истек. Осталось дней: 0. Ограничения пробной версии действуют.", info.getDisplayLicenseInfo());
        }

        [Fact]
        public void TheProgramWritesWhatItCanBuildAndExitsWithTheFailures()
        {
            string errors;
            // The exit code is 1 even though two packages are written, because any package that
            // fails to build makes the run count as failed.
            Assert.Equal(1, run("\"" + sample + "\"", out errors));
            Assert.Contains("Ошибка: Не построены пакеты: Инкрементальная загрузка: The executable moniker \"1482855794\"", errors);
            Assert.Contains("Аналитическая база: The executable moniker \"1482856656\"", errors);
            // Sorting by name makes the comparison independent of the order GetFiles returns.
            Assert.Equal(new[] { "Преобразования.dtsx", "Хранилище.dtsx" },
                Array.ConvertAll(Directory.GetFiles(output), Path.GetFileName).OrderBy(n => n));
            Assert.Contains("<Task Name=\"Settings\"", File.ReadAllText(Path.Combine(output, "Хранилище.dtsx")));
        }

        [Fact]
        public void TheProgramReportsAMissingSchema()
        {
            string errors;
            // A bare relative name that does not exist; the error comes from reading the file.
            Assert.Equal(1, run("missing.xml", out errors));
            Assert.Contains("Ошибка: Could not find file", errors);
        }

        /// <summary>Runs the generator on a schema into the output folder; returns its exit code.</summary>
        private int run(string schema, out string errors)
        {
            // The caller quotes the schema argument itself, while the exe and output paths are
            // quoted here so paths with spaces survive.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + schema + " \"" + output + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                // Standard output is drained and discarded, and both streams are read before
                // waiting, so the child never blocks on a full pipe.
                process.StandardOutput.ReadToEndAsync();
                var stderr = process.StandardError.ReadToEndAsync();
                // The process is killed before the assertion fails, so a stuck generator does not
                // outlive the test.
                bool exited = process.WaitForExit(60000);
                if (!exited) process.Kill();
                Assert.True(exited, "the generator did not exit");
                errors = stderr.Result;
                return process.ExitCode;
            }
        }

        [Fact]
        public void ACancelledRunStopsBetweenBuilders()
        {
            var worker = new GeneratorWorker(new GeneratorInfo(sample, output)) { WorkerSupportsCancellation = true };
            var done = new ManualResetEvent(false);
            RunWorkerCompletedEventArgs result = null;
            worker.RunWorkerCompleted += (sender, e) => { result = e; done.Set(); };
            worker.RunWorkerAsync();
            // Cancelling straight after the start stops the run before every builder has written
            // its package, which is why fewer than two files exist.
            worker.CancelAsync();

            Assert.True(done.WaitOne(60000));
            Assert.True(result.Cancelled);
            Assert.True(Directory.GetFiles(output).Length < 2);
        }

        [Fact]
        public void ACancelDuringTheLastBuilderEndsTheRunAsCancelled()
        {
            // Progress is then raised on the worker's thread, so the cancel lands during the builder.
            var previous = SynchronizationContext.Current;
            // BackgroundWorker takes the current context when RunWorkerAsync starts. With this
            // context its ProgressChanged and RunWorkerCompleted handlers run inline on the worker
            // thread. The previous context is put back right afterwards so other code is
            // unaffected.
            SynchronizationContext.SetSynchronizationContext(new InlineContext());
            var worker = new GeneratorWorker(new GeneratorInfo(sample, output)) { WorkerSupportsCancellation = true };
            RunWorkerCompletedEventArgs result = null;
            // Cancels as soon as progress announces the build of the analytical database package,
            // the last builder.
            worker.ProgressChanged += (sender, e) => { if ((string)e.UserState == "Построение пакета: Аналитическая база") worker.CancelAsync(); };
            worker.RunWorkerCompleted += (sender, e) => result = e;
            worker.RunWorkerAsync();
            SynchronizationContext.SetSynchronizationContext(previous);

            // Polls for the result, because the completed handler also runs on the worker thread
            // and there is no event to wait on.
            Assert.True(SpinWait.SpinUntil(() => result != null, 60000));
            Assert.True(result.Cancelled);
            // The two packages built earlier stay on disk, yet the run still reports itself as
            // cancelled.
            Assert.Equal(2, Directory.GetFiles(output).Length);
        }

        private class InlineContext : SynchronizationContext
        {
            /// <summary>
            /// Runs the callback at once on the posting thread instead of queueing it.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state) { callback(state); }
        }
    }
}
