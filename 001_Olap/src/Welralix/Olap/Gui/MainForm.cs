/*
 * Shows a fixed-size progress window that runs a GeneratorWorker in the background and quits the
 * application when that run ends. The worker is created and started only in the Load handler.
 * Before that, the handler writes the entry assembly's version into the title and the
 * GeneratorInfo's license text into the lower label. Progress reports update the caption and the
 * bar. Both the Cancel button and closing the form request cancellation. On completion the outcome
 * is logged, or a worker error is rethrown, and then Application.Exit is called.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using log4net;

namespace Welralix.Olap.Gui
{
    /// <summary>
    /// Главная форма.
    /// </summary>
    public class MainForm : Form
    {
        #region Fields

        /// <summary>
        /// Logger instance.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MainForm));

        /// <summary>
        /// Container for <see cref="Component"/> instances.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Кнопка Отмена.
        /// </summary>
        private Button btnCancel;

        /// <summary>
        /// Индикатор прогресса.
        /// </summary>
        private ProgressBar pbProgress;

        /// <summary>
        /// Текстовая метка.
        /// </summary>
        private Label lblCaption;

        /// <summary>
        /// Текстовая метка.
        /// </summary>
        private Label lblStage;

        private PictureBox pbInformation;

        private Label lblLicInfo;

        /// <summary>
        /// Set only by the constructor that takes it, so it is null when the parameterless
        /// constructor is used; the Load handler reads it for the license text and passes it to the
        /// worker.
        /// </summary>
        readonly GeneratorInfo _info;

        /// <summary>
        /// Null until the Load handler calls InitializeWorker; the closing handler checks for that
        /// case.
        /// </summary>
        private GeneratorWorker _worker;
        #endregion

        #region Constructor

        /// <inheritdoc/>
        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="MainForm"/>
        /// </summary>
        /// <param name="info">Mutually binded properties.</param>
        public MainForm(GeneratorInfo info)
            : this()
        {
            // Runs after InitializeComponent through this(), which is fine because the Load
            // handler registered there reads _info only later, when the form is shown.
            _info = info;
        }
        #endregion

        #region Methods

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Designer generated code

        /// <summary>
        /// Designer generated code.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));

            #region Создаем элементы формы.

            this.btnCancel = new Button();
            this.pbProgress = new ProgressBar();
            this.lblCaption = new Label();
            this.lblStage = new Label();
            this.pbInformation = new PictureBox();
            this.lblLicInfo = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.pbInformation)).BeginInit();
            this.SuspendLayout();

            // 
            // cancelBtn
            // 
            this.btnCancel.Location = new System.Drawing.Point(648, 132);
            this.btnCancel.Margin = new Padding(4, 4, 4, 4);
            this.btnCancel.Name = "cancelBtn";
            this.btnCancel.Size = new System.Drawing.Size(100, 28);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += delegate
            {
                lblCaption.Text = @"Загрузка прервана пользователем.";
                lblCaption.ForeColor = System.Drawing.Color.Red;
                _worker.CancelAsync();
            };

            // 
            // progressBar
            // 
            this.pbProgress.Location = new System.Drawing.Point(180, 50);
            this.pbProgress.Margin = new Padding(4, 4, 4, 4);
            this.pbProgress.Name = "progressBar";
            this.pbProgress.Size = new System.Drawing.Size(568, 25);
            this.pbProgress.TabIndex = 1;

            // 
            // materialLbl
            // 
            this.lblCaption.Location = new System.Drawing.Point(180, 80);
            this.lblCaption.Margin = new Padding(4, 0, 4, 0);
            this.lblCaption.Name = "materialLbl";
            this.lblCaption.Size = new System.Drawing.Size(568, 36);
            this.lblCaption.TabIndex = 2;
            // 
            // stageLbl
            // 
            this.lblStage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblStage.Location = new System.Drawing.Point(12, 11);
            this.lblStage.Margin = new Padding(4, 0, 4, 0);
            this.lblStage.Name = "stageLbl";
            this.lblStage.Size = new System.Drawing.Size(736, 17);
            this.lblStage.TabIndex = 5;
            this.lblStage.Text = "";
            #endregion

            #region
            // 
            // pictureBox1
            // 
            this.pbInformation.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pbInformation.Location = new System.Drawing.Point(1, 32);
            this.pbInformation.Margin = new Padding(4, 4, 4, 4);
            this.pbInformation.Name = "pictureBox1";
            this.pbInformation.Size = new System.Drawing.Size(171, 128);
            this.pbInformation.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbInformation.TabIndex = 6;
            this.pbInformation.TabStop = false;

            // 
            // lblLicInfo
            // 
            this.lblLicInfo.ForeColor = System.Drawing.Color.Navy;
            this.lblLicInfo.Location = new System.Drawing.Point(176, 132);
            this.lblLicInfo.Margin = new Padding(4, 0, 4, 0);
            this.lblLicInfo.Name = "lblLic";
            this.lblLicInfo.Size = new System.Drawing.Size(464, 42);
            this.lblLicInfo.TabIndex = 7;
            this.lblLicInfo.Text = "";
            #endregion

            #region Подстраиваем размер элементов и формы под содержимое.

            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(761, 171);
            this.Controls.Add(this.lblLicInfo);
            this.Controls.Add(this.pbInformation);
            this.Controls.Add(this.lblStage);
            this.Controls.Add(this.lblCaption);
            this.Controls.Add(this.pbProgress);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Загрузчик кубов одного факта версии 2.0.2";
            this.Load += delegate
            {
                Assembly entry = Assembly.GetEntryAssembly();
                this.Text = this.Text.Replace("2.0.2", entry.GetName().Version.ToString());
                this.lblLicInfo.Text = _info.getDisplayLicenseInfo();
                InitializeWorker();
            };
            this.FormClosing += new FormClosingEventHandler(MainForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pbInformation)).EndInit();
            this.ResumeLayout(false);
            #endregion

        }

        #endregion Designer generated code

        #region Event handlers

        #region Worker
        /// <summary>
        /// Создает и запускает фоновый обработчик.
        /// </summary>
        private void InitializeWorker()
        {
            _worker = new GeneratorWorker(_info);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            _worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            // The CancelAsync calls from the Cancel button and FormClosing rely on this flag being
            // set before the run starts.
            _worker.WorkerSupportsCancellation = true;
            _worker.RunWorkerAsync();
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancellation is tested before Error, so a cancelled run is only logged.
            if (e.Cancelled)
            {
                _logger.Info(@"Работа прервана пользователем.");                
            }
            else if (e.Error != null)
            {
                // Wraps the worker's exception as the InnerException of a new one with the same
                // message; when this throws, Application.Exit below is not reached.
                throw new Exception(e.Error.Message, e.Error);
            }
            else
            {
                _logger.Info(@"Работа успешно завершена.");                
            }
            Application.Exit();
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState is cast to string, so the worker must report a string or null.
            lblCaption.Text = (string)e.UserState;
            // A ProgressBar rejects values outside Minimum..Maximum, which is 0 to 100 unless
            // changed.
            pbProgress.Value = e.ProgressPercentage;
        }
        #endregion Worker

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The form may close before Load created the worker; closing is not held back, so
            // cancellation is only requested, not awaited.
            if (_worker != null && _worker.IsBusy)
            {
                _worker.CancelAsync();
            }
        }
        #endregion Event handlers
    }
}
