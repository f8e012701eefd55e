using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using log4net;
using Microsoft.SqlServer.Dts.Runtime;

namespace Welralix.Olap.Gui
{
    /// <summary>
    /// Фоновый обработчик: по очереди строит пакеты и сохраняет их в папку результатов.
    /// </summary>
    public class GeneratorWorker : BackgroundWorker
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(GeneratorWorker));

        private readonly GeneratorInfo _info;

        public GeneratorWorker(GeneratorInfo info)
        {
            _info = info;
            WorkerReportsProgress = true;
        }

        /// <summary>
        /// Runs each builder in turn. A failed builder is logged and reported and the next one runs;
        /// after the last, the failures end the run with one error that names them. A cancel stops
        /// the loop before the next builder; any cancel, even during the last, ends the run as cancelled.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            var steps = new List<KeyValuePair<string, Func<DataFlowBuilder>>>();
            steps.Add(Step("Хранилище", () => new DimensionPackageBuilder(_info.Schema, _info.License)));
            steps.Add(Step("Преобразования", () => new FactPackageBuilder(_info.Schema, _info.License)));
            if (_info.Schema.CreateIncPackage)
            {
                steps.Add(Step("Инкрементальная загрузка", () => new PackageBuilder2(_info.Schema, null, _info.License)));
            }
            steps.Add(Step("Аналитическая база", () => new TimestampedPackageBuilder(_info.Schema)));

            Directory.CreateDirectory(_info.OutputFolder);
            var failures = new List<string>();
            for (int i = 0; i < steps.Count && !CancellationPending; i++)
            {
                string caption = steps[i].Key;
                ReportProgress(i * 100 / steps.Count, "Построение пакета: " + caption);
                try
                {
                    DataFlowBuilder builder = steps[i].Value();
                    builder.BuildDataFlowPipeline();
                    string fileName = Path.Combine(_info.OutputFolder, caption + ".dtsx");
                    new Application().SaveToXml(fileName, builder.GetConnectionFactory().GetPackage(), null);
                    _logger.Info("Пакет сохранен: " + fileName);
                }
                catch (Exception ex)
                {
                    _logger.Error("Пакет не построен: " + caption, ex);
                    failures.Add(caption + ": " + ex.Message);
                    ReportProgress(i * 100 / steps.Count, "Ошибка: " + caption + ": " + ex.Message);
                }
            }
            if (CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            ReportProgress(100, "Готово");
            if (failures.Count > 0)
            {
                throw new Exception("Не построены пакеты: " + string.Join("; ", failures.ToArray()));
            }
        }

        /// <summary>
        /// Hands an error that a completion handler throws to Application.ThreadException: the UI
        /// thread raises this event from a posted call, and Mono drops what such a call throws.
        /// </summary>
        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            try
            {
                base.OnRunWorkerCompleted(e);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.Application.OnThreadException(ex);
            }
        }

        private static KeyValuePair<string, Func<DataFlowBuilder>> Step(string caption, Func<DataFlowBuilder> create)
        {
            return new KeyValuePair<string, Func<DataFlowBuilder>>(caption, create);
        }
    }
}
