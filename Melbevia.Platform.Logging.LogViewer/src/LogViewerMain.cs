/*
 * Main window of a log viewer that reads log folders through a LogManager and shows the messages
 * it reports in a list view, with a detail pane for the selected one. Main first registers an
 * assembly resolver that loads missing assemblies from resources embedded in this executable, then
 * runs the form. The constructor creates the LogManager, subscribes to its four events, loads the
 * configured folders and builds the list columns and the sort and limit choices. During a refresh
 * LogManager raises BeginRefresh, then one notify event per message, then EndRefresh. Each message
 * becomes a row that waits in m_PendingNodes and is added to the list in one batch at the end;
 * RefreshAll empties the list. Filter combo boxes reload their choices from LogManager when they
 * get focus and send the chosen text back, where an empty string means no filter.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Configuration;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using System.IO;
using Melbevia.Platform.Logging;


namespace Melbevia.Platform.Logging.LogViewer
{
    /// <summary>
    /// Log Viewer
    /// </summary>
    public class LogViewerMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Caption of a date-range button while that date filter is off. The designer starts both
        /// buttons with this same text.
        /// </summary>
        private const string ENABLE_FILTER = "+";
        /// <summary>
        /// Caption of a date-range button while that date filter is applied and its picker is
        /// locked.
        /// </summary>
        private const string CANCEL_FILTER = "X";

        private System.Windows.Forms.Panel bpTopButtonPanel;
        private System.Windows.Forms.Label lblFeatureDesc;
        private System.Windows.Forms.Panel panListViewPanel;
        private System.Windows.Forms.Panel panMsgDetail;
        private System.Windows.Forms.RichTextBox txtMsgDetail;
        private System.Windows.Forms.Button btnStartStop;
        private System.Windows.Forms.GroupBox meGroupBox1;
        private System.Windows.Forms.ComboBox cbxFilterModule;
        private System.Windows.Forms.GroupBox meGroupBox2;
        private System.Windows.Forms.ComboBox cbxFilterSeverity;
        private System.Windows.Forms.Panel panMain;
        private System.Windows.Forms.Panel panControls;
        private System.Windows.Forms.GroupBox meGroupBox4;
        private System.Windows.Forms.ComboBox cbxMessageType;
        private System.Windows.Forms.GroupBox meGroupBox5;
        private System.Windows.Forms.ComboBox cbxThreadIds;
        private System.Windows.Forms.GroupBox meGroupBox6;
        private System.Windows.Forms.ComboBox cbxWebServiceName;
        private System.Windows.Forms.Panel panWebFilters;
        private System.Windows.Forms.Panel panUIFilters;
        private System.Windows.Forms.GroupBox meGroupBox7;
        private System.Windows.Forms.ComboBox cbxFilterUIEvent;
        private System.Windows.Forms.GroupBox meGroupBox8;
        private System.Windows.Forms.DateTimePicker dtpFilterFromDate;
        private System.Windows.Forms.DateTimePicker dtpFilterToDate;
        private System.Windows.Forms.Button btnCancelDateFrom;
        private System.Windows.Forms.GroupBox meGroupBox3;
        private System.Windows.Forms.ComboBox cbxMessageLimit;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ComboBox cbxSort;
        private System.Windows.Forms.Button btnCancelDateTo;
        private System.Windows.Forms.ComboBox cbxLogPath;
        private System.Windows.Forms.StatusBar statusBar1;
        private System.Windows.Forms.Panel panMessageList;
        private System.Windows.Forms.ListView lvMessages;
        private System.Windows.Forms.Splitter splitMsgSplitter;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cbxApplication;
        private System.Windows.Forms.Button btnAddLogPath;
        private System.Windows.Forms.CheckBox cbSeverityAbove;
        private System.ComponentModel.Container components = null;

        [STAThread]


        static void Main()
        {

            // The handler is attached before the form is constructed, because constructing it is
            // the first point where the logging library types are needed.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            // With this off, Windows Forms does not throw when a control is touched from a thread
            // other than the one that created it.
            Control.CheckForIllegalCrossThreadCalls = false;
            Application.Run(new LogViewerMain());
        }

        /// <summary>
        /// Assemblies already loaded from resources, keyed by simple name. A repeat request for the
        /// same name returns the same Assembly object instead of loading the bytes a second time.
        /// </summary>
        private static Dictionary<string, Assembly> libs = new Dictionary<string, Assembly>();
        /// <summary>
        /// Resolves a failed load by simple name. For a request "Foo, Culture=neutral" the name is
        /// "Foo", and the resource looked up is this class's namespace +
        /// ".Embedded_Assemblies.Foo.dll". If no such resource exists it returns null, and the
        /// runtime reports the load failure as usual.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            if (libs.ContainsKey(name))
            {
                return libs[name];
            }
            using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(LogViewerMain).Namespace + ".Embedded_Assemblies." + name + ".dll"))
            {
                if (stream == null)
                {
                    return null;
                }
                // Reads the whole resource into memory. The cast to int limits this to resources
                // under 2 GB.
                byte[] assemblyData = new BinaryReader(stream).ReadBytes((int)stream.Length);
                Assembly assmbly = Assembly.Load(assemblyData);
                // Cached before returning so later requests hit the dictionary.
                libs[name] = assmbly;
                return assmbly;
            }
        }

        /// <summary>
        /// Source name passed to every logging call in this form.
        /// </summary>
        private string                          ModuleName                  = "LogViewer";
        /// <summary>
        /// Set by OnFormShown so its message pump runs only on the first call.
        /// </summary>
        private bool                            m_ShownFirstTime = false;

        private LogManager                      m_LogManager;
        /// <summary>
        /// Localized text placed first in each filter combo box. GetGenericFilterSelection turns it
        /// into an empty string.
        /// </summary>
        private string                          m_RemoveFilterLiteral;
        /// <summary>
        /// Localized last choice of the message-limit box. It maps to MaximumMessages = -1.
        /// </summary>
        private string                          m_UnlimitedLiteral;

        private string                          m_LitStart;
        private string                          m_LitStop;
        private LogViewerConfig                 m_LogViewerConfig;
        /// <summary>
        /// Rows collected between BeginRefresh and EndRefresh. The SortedList keeps them ordered by
        /// key (time text plus counter) so they are flushed in that order.
        /// </summary>
        private SortedList                      m_PendingNodes;
        /// <summary>
        /// Counter appended to each pending key. SortedList.Add throws on a duplicate key, and two
        /// messages can share the same time text.
        /// </summary>
        private int                             m_MsgNumber;
        private string                          m_LastAddLogPathFolder = "";

        private System.Resources.ResourceManager m_ResourceManager;


        // Logger
        ILogger                                 m_Log;

        public LogViewerMain()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Text literals are read by numeric id from the TextLiterals resources of the assembly
            // that holds LoggingViewerText. See GetText.
            m_ResourceManager = new System.Resources.ResourceManager("Melbevia.Platform.Logging.LogViewer.TextLiterals", typeof(LoggingViewerText).Assembly);

            // Setup logging
            LoggingFactory.InitializeLogging();
            // Logging must be set up before LoadPathEntries runs, because that method logs configuration
            // failures.
            m_Log = LoggingFactory.GetLogger();

            // Create configuration
            m_LogViewerConfig = new LogViewerConfig();

            // Create any 'pending' list view nodes
            m_PendingNodes = new SortedList(10000);

            // Create the Log Manager object - Initializes the log path and specifies the extracted log message events
            m_LogManager = new LogManager();
            // Default folder under Program Files. It is replaced as soon as a configured folder is
            // selected at the next step.
            m_LogManager.LogFilePath = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\radiant\SMW\log\";
            // Subscribed before any folder is chosen or reading is started, so no message reported
            // by the manager is missed.
            m_LogManager.LogMessageNotifyEvent += new LogMsgEventHandler(OnLogMessageNotifyEvent);
            m_LogManager.BeginRefreshEvent += new EventHandler(OnBeginRefreshEvent);
            m_LogManager.EndRefreshEvent += new EventHandler(OnEndRefreshEvent);
            m_LogManager.RefreshAllEvent += new EventHandler(OnRefreshAllEvent);

            // Load any LogPath values (customized search directories) from the AppConfig XML file
            LoadPathEntries();
            // Setting SelectedIndex raises cbxLogPath_SelectedIndexChanged, which copies the first
            // configured folder into LogManager.LogFilePath. With no configured folders the
            // Program Files default stays.
            if(cbxLogPath.Items.Count > 0) cbxLogPath.SelectedIndex = 0;

            // Initialize the message List View
            lvMessages.Clear();
            // The seven columns follow the order in which AddNewLogMessage fills its sub-items:
            // time, type, severity, log name, thread, action, location. Widths are in pixels.
            lvMessages.Columns.Add(GetText(211116), 180, HorizontalAlignment.Left);
            lvMessages.Columns.Add(GetText(211107), 40, HorizontalAlignment.Left);
            lvMessages.Columns.Add(GetText(211108), 60, HorizontalAlignment.Left);
            lvMessages.Columns.Add(GetText(211109), 140, HorizontalAlignment.Left);
            lvMessages.Columns.Add(GetText(211110), 60, HorizontalAlignment.Left);
            lvMessages.Columns.Add(GetText(211117), 60, HorizontalAlignment.Left);
            lvMessages.Columns.Add(GetText(211119), 290, HorizontalAlignment.Left);

            // Must run after m_LogManager is created, because setting the sort and limit
            // selections raises handlers that write to the list view and to LogManager.
            OnUpdateTextLiterals();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

#region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogViewerMain));
            this.panMain = new System.Windows.Forms.Panel();
            this.panListViewPanel = new System.Windows.Forms.Panel();
            this.splitMsgSplitter = new System.Windows.Forms.Splitter();
            this.panMessageList = new System.Windows.Forms.Panel();
            this.lvMessages = new System.Windows.Forms.ListView();
            this.panMsgDetail = new System.Windows.Forms.Panel();
            this.txtMsgDetail = new System.Windows.Forms.RichTextBox();
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this.panControls = new System.Windows.Forms.Panel();
            this.meGroupBox6 = new System.Windows.Forms.GroupBox();
            this.cbxWebServiceName = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cbxApplication = new System.Windows.Forms.ComboBox();
            this.panWebFilters = new System.Windows.Forms.Panel();
            this.panUIFilters = new System.Windows.Forms.Panel();
            this.meGroupBox7 = new System.Windows.Forms.GroupBox();
            this.cbxFilterUIEvent = new System.Windows.Forms.ComboBox();
            this.meGroupBox3 = new System.Windows.Forms.GroupBox();
            this.cbxMessageLimit = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cbxSort = new System.Windows.Forms.ComboBox();
            this.meGroupBox8 = new System.Windows.Forms.GroupBox();
            this.btnCancelDateTo = new System.Windows.Forms.Button();
            this.btnCancelDateFrom = new System.Windows.Forms.Button();
            this.dtpFilterToDate = new System.Windows.Forms.DateTimePicker();
            this.dtpFilterFromDate = new System.Windows.Forms.DateTimePicker();
            this.meGroupBox5 = new System.Windows.Forms.GroupBox();
            this.cbxThreadIds = new System.Windows.Forms.ComboBox();
            this.meGroupBox4 = new System.Windows.Forms.GroupBox();
            this.cbxMessageType = new System.Windows.Forms.ComboBox();
            this.meGroupBox2 = new System.Windows.Forms.GroupBox();
            this.cbSeverityAbove = new System.Windows.Forms.CheckBox();
            this.cbxFilterSeverity = new System.Windows.Forms.ComboBox();
            this.meGroupBox1 = new System.Windows.Forms.GroupBox();
            this.cbxFilterModule = new System.Windows.Forms.ComboBox();
            this.bpTopButtonPanel = new System.Windows.Forms.Panel();
            this.btnAddLogPath = new System.Windows.Forms.Button();
            this.cbxLogPath = new System.Windows.Forms.ComboBox();
            this.btnStartStop = new System.Windows.Forms.Button();
            this.lblFeatureDesc = new System.Windows.Forms.Label();
            this.panMain.SuspendLayout();
            this.panListViewPanel.SuspendLayout();
            this.panMessageList.SuspendLayout();
            this.panMsgDetail.SuspendLayout();
            this.panControls.SuspendLayout();
            this.meGroupBox6.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panUIFilters.SuspendLayout();
            this.meGroupBox7.SuspendLayout();
            this.meGroupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.meGroupBox8.SuspendLayout();
            this.meGroupBox5.SuspendLayout();
            this.meGroupBox4.SuspendLayout();
            this.meGroupBox2.SuspendLayout();
            this.meGroupBox1.SuspendLayout();
            this.bpTopButtonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panMain
            // 
            this.panMain.BackColor = System.Drawing.SystemColors.Control;
            this.panMain.Controls.Add(this.panListViewPanel);
            this.panMain.Controls.Add(this.panControls);
            this.panMain.Controls.Add(this.bpTopButtonPanel);
            this.panMain.Controls.Add(this.lblFeatureDesc);
            this.panMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panMain.Location = new System.Drawing.Point(0, 0);
            this.panMain.Name = "panMain";
            this.panMain.Size = new System.Drawing.Size(950, 573);
            this.panMain.TabIndex = 0;
            // 
            // panListViewPanel
            // 
            this.panListViewPanel.BackColor = System.Drawing.SystemColors.Highlight;
            this.panListViewPanel.Controls.Add(this.splitMsgSplitter);
            this.panListViewPanel.Controls.Add(this.panMessageList);
            this.panListViewPanel.Controls.Add(this.panMsgDetail);
            this.panListViewPanel.Controls.Add(this.statusBar1);
            this.panListViewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panListViewPanel.Location = new System.Drawing.Point(0, 168);
            this.panListViewPanel.Name = "panListViewPanel";
            this.panListViewPanel.Size = new System.Drawing.Size(950, 405);
            this.panListViewPanel.TabIndex = 4;
            // 
            // splitMsgSplitter
            // 
            this.splitMsgSplitter.BackColor = System.Drawing.Color.SlateGray;
            this.splitMsgSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitMsgSplitter.Location = new System.Drawing.Point(0, 232);
            this.splitMsgSplitter.Name = "splitMsgSplitter";
            this.splitMsgSplitter.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.splitMsgSplitter.Size = new System.Drawing.Size(950, 5);
            this.splitMsgSplitter.TabIndex = 7;
            this.splitMsgSplitter.TabStop = false;
            // 
            // panMessageList
            // 
            this.panMessageList.BackColor = System.Drawing.Color.Brown;
            this.panMessageList.Controls.Add(this.lvMessages);
            this.panMessageList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panMessageList.Location = new System.Drawing.Point(0, 0);
            this.panMessageList.Name = "panMessageList";
            this.panMessageList.Size = new System.Drawing.Size(950, 237);
            this.panMessageList.TabIndex = 6;
            // 
            // lvMessages
            // 
            this.lvMessages.BackColor = System.Drawing.Color.White;
            this.lvMessages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvMessages.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lvMessages.FullRowSelect = true;
            this.lvMessages.GridLines = true;
            this.lvMessages.HideSelection = false;
            this.lvMessages.Location = new System.Drawing.Point(0, 0);
            this.lvMessages.MultiSelect = false;
            this.lvMessages.Name = "lvMessages";
            this.lvMessages.Size = new System.Drawing.Size(950, 237);
            this.lvMessages.TabIndex = 2;
            this.lvMessages.UseCompatibleStateImageBehavior = false;
            this.lvMessages.View = System.Windows.Forms.View.Details;
            this.lvMessages.SelectedIndexChanged += new System.EventHandler(this.lvMessages_SelectedIndexChanged);
            // 
            // panMsgDetail
            // 
            this.panMsgDetail.BackColor = System.Drawing.Color.LightGray;
            this.panMsgDetail.Controls.Add(this.txtMsgDetail);
            this.panMsgDetail.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panMsgDetail.Location = new System.Drawing.Point(0, 237);
            this.panMsgDetail.Name = "panMsgDetail";
            this.panMsgDetail.Size = new System.Drawing.Size(950, 144);
            this.panMsgDetail.TabIndex = 4;
            // 
            // txtMsgDetail
            // 
            this.txtMsgDetail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtMsgDetail.Location = new System.Drawing.Point(0, 0);
            this.txtMsgDetail.Name = "txtMsgDetail";
            this.txtMsgDetail.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
            this.txtMsgDetail.Size = new System.Drawing.Size(950, 144);
            this.txtMsgDetail.TabIndex = 0;
            this.txtMsgDetail.Text = "";
            // 
            // statusBar1
            // 
            this.statusBar1.Location = new System.Drawing.Point(0, 381);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Size = new System.Drawing.Size(950, 24);
            this.statusBar1.TabIndex = 5;
            // 
            // panControls
            // 
            this.panControls.BackColor = System.Drawing.Color.LightSteelBlue;
            this.panControls.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panControls.Controls.Add(this.meGroupBox6);
            this.panControls.Controls.Add(this.groupBox1);
            this.panControls.Controls.Add(this.panWebFilters);
            this.panControls.Controls.Add(this.panUIFilters);
            this.panControls.Controls.Add(this.meGroupBox3);
            this.panControls.Controls.Add(this.groupBox2);
            this.panControls.Controls.Add(this.meGroupBox8);
            this.panControls.Controls.Add(this.meGroupBox5);
            this.panControls.Controls.Add(this.meGroupBox4);
            this.panControls.Controls.Add(this.meGroupBox2);
            this.panControls.Controls.Add(this.meGroupBox1);
            this.panControls.Dock = System.Windows.Forms.DockStyle.Top;
            this.panControls.ForeColor = System.Drawing.Color.Black;
            this.panControls.Location = new System.Drawing.Point(0, 56);
            this.panControls.Name = "panControls";
            this.panControls.Size = new System.Drawing.Size(950, 112);
            this.panControls.TabIndex = 2;
            // 
            // meGroupBox6
            // 
            this.meGroupBox6.BackColor = System.Drawing.Color.LightSteelBlue;
            this.meGroupBox6.Controls.Add(this.cbxWebServiceName);
            this.meGroupBox6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.meGroupBox6.ForeColor = System.Drawing.Color.Black;
            this.meGroupBox6.Location = new System.Drawing.Point(505, 50);
            this.meGroupBox6.Name = "meGroupBox6";
            this.meGroupBox6.Size = new System.Drawing.Size(320, 48);
            this.meGroupBox6.TabIndex = 5;
            this.meGroupBox6.TabStop = false;
            this.meGroupBox6.Text = "Service Name";
            // 
            // cbxWebServiceName
            // 
            this.cbxWebServiceName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxWebServiceName.Location = new System.Drawing.Point(8, 16);
            this.cbxWebServiceName.MaxDropDownItems = 10;
            this.cbxWebServiceName.Name = "cbxWebServiceName";
            this.cbxWebServiceName.Size = new System.Drawing.Size(304, 21);
            this.cbxWebServiceName.Sorted = true;
            this.cbxWebServiceName.TabIndex = 0;
            this.cbxWebServiceName.SelectedIndexChanged += new System.EventHandler(this.cbxWebServiceName_SelectedIndexChanged);
            this.cbxWebServiceName.Enter += new System.EventHandler(this.cbxWebServiceName_Enter);
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.LightSteelBlue;
            this.groupBox1.Controls.Add(this.cbxApplication);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.ForeColor = System.Drawing.Color.Black;
            this.groupBox1.Location = new System.Drawing.Point(254, 50);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(244, 48);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Application";
            // 
            // cbxApplication
            // 
            this.cbxApplication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxApplication.Location = new System.Drawing.Point(6, 16);
            this.cbxApplication.MaxDropDownItems = 10;
            this.cbxApplication.Name = "cbxApplication";
            this.cbxApplication.Size = new System.Drawing.Size(232, 21);
            this.cbxApplication.TabIndex = 0;
            this.cbxApplication.SelectedIndexChanged += new System.EventHandler(this.cbxApplication_SelectedIndexChanged);
            this.cbxApplication.Enter += new System.EventHandler(this.cbxApplication_Enter);
            // 
            // panWebFilters
            // 
            this.panWebFilters.Location = new System.Drawing.Point(472, 48);
            this.panWebFilters.Name = "panWebFilters";
            this.panWebFilters.Size = new System.Drawing.Size(320, 48);
            this.panWebFilters.TabIndex = 10;
            this.panWebFilters.Visible = false;
            // 
            // panUIFilters
            // 
            this.panUIFilters.Controls.Add(this.meGroupBox7);
            this.panUIFilters.Location = new System.Drawing.Point(472, 48);
            this.panUIFilters.Name = "panUIFilters";
            this.panUIFilters.Size = new System.Drawing.Size(320, 48);
            this.panUIFilters.TabIndex = 11;
            this.panUIFilters.Visible = false;
            // 
            // meGroupBox7
            // 
            this.meGroupBox7.BackColor = System.Drawing.Color.LightSteelBlue;
            this.meGroupBox7.Controls.Add(this.cbxFilterUIEvent);
            this.meGroupBox7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.meGroupBox7.ForeColor = System.Drawing.Color.Black;
            this.meGroupBox7.Location = new System.Drawing.Point(0, 0);
            this.meGroupBox7.Name = "meGroupBox7";
            this.meGroupBox7.Size = new System.Drawing.Size(144, 48);
            this.meGroupBox7.TabIndex = 0;
            this.meGroupBox7.TabStop = false;
            this.meGroupBox7.Text = "UI Event";
            // 
            // cbxFilterUIEvent
            // 
            this.cbxFilterUIEvent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxFilterUIEvent.Location = new System.Drawing.Point(8, 16);
            this.cbxFilterUIEvent.MaxDropDownItems = 10;
            this.cbxFilterUIEvent.Name = "cbxFilterUIEvent";
            this.cbxFilterUIEvent.Size = new System.Drawing.Size(128, 21);
            this.cbxFilterUIEvent.Sorted = true;
            this.cbxFilterUIEvent.TabIndex = 0;
            this.cbxFilterUIEvent.SelectedIndexChanged += new System.EventHandler(this.cbxFilterUIEvent_SelectedIndexChanged);
            this.cbxFilterUIEvent.Enter += new System.EventHandler(this.cbxFilterUIEvent_Enter);
            // 
            // meGroupBox3
            // 
            this.meGroupBox3.BackColor = System.Drawing.Color.LightSteelBlue;
            this.meGroupBox3.Controls.Add(this.cbxMessageLimit);
            this.meGroupBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.meGroupBox3.ForeColor = System.Drawing.Color.Black;
            this.meGroupBox3.Location = new System.Drawing.Point(136, 50);
            this.meGroupBox3.Name = "meGroupBox3";
            this.meGroupBox3.Size = new System.Drawing.Size(112, 48);
            this.meGroupBox3.TabIndex = 6;
            this.meGroupBox3.TabStop = false;
            this.meGroupBox3.Text = "Message Limit";
            // 
            // cbxMessageLimit
            // 
            this.cbxMessageLimit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxMessageLimit.Location = new System.Drawing.Point(8, 16);
            this.cbxMessageLimit.MaxDropDownItems = 10;
            this.cbxMessageLimit.Name = "cbxMessageLimit";
            this.cbxMessageLimit.Size = new System.Drawing.Size(96, 21);
            this.cbxMessageLimit.TabIndex = 0;
            this.cbxMessageLimit.SelectedIndexChanged += new System.EventHandler(this.cbxMessageLimit_SelectedIndexChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.BackColor = System.Drawing.Color.LightSteelBlue;
            this.groupBox2.Controls.Add(this.cbxSort);
            this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox2.ForeColor = System.Drawing.Color.Black;
            this.groupBox2.Location = new System.Drawing.Point(0, 50);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(136, 48);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Sort";
            // 
            // cbxSort
            // 
            this.cbxSort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxSort.Location = new System.Drawing.Point(8, 16);
            this.cbxSort.MaxDropDownItems = 2;
            this.cbxSort.Name = "cbxSort";
            this.cbxSort.Size = new System.Drawing.Size(121, 21);
            this.cbxSort.TabIndex = 0;
            this.cbxSort.SelectedIndexChanged += new System.EventHandler(this.cbxSort_SelectedIndexChanged);
            // 
            // meGroupBox8
            // 
            this.meGroupBox8.BackColor = System.Drawing.Color.LightSteelBlue;
            this.meGroupBox8.Controls.Add(this.btnCancelDateTo);
            this.meGroupBox8.Controls.Add(this.btnCancelDateFrom);
            this.meGroupBox8.Controls.Add(this.dtpFilterToDate);
            this.meGroupBox8.Controls.Add(this.dtpFilterFromDate);
            this.meGroupBox8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.meGroupBox8.ForeColor = System.Drawing.Color.Black;
            this.meGroupBox8.Location = new System.Drawing.Point(614, 0);
            this.meGroupBox8.Name = "meGroupBox8";
            this.meGroupBox8.Size = new System.Drawing.Size(320, 48);
            this.meGroupBox8.TabIndex = 4;
            this.meGroupBox8.TabStop = false;
            this.meGroupBox8.Text = "DateTime Range";
            // 
            // btnCancelDateTo
            // 
            this.btnCancelDateTo.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnCancelDateTo.Location = new System.Drawing.Point(288, 16);
            this.btnCancelDateTo.Name = "btnCancelDateTo";
            this.btnCancelDateTo.Size = new System.Drawing.Size(21, 21);
            this.btnCancelDateTo.TabIndex = 3;
            this.btnCancelDateTo.Text = "+";
            this.btnCancelDateTo.Click += new System.EventHandler(this.btnCancelDateTo_Click);
            // 
            // btnCancelDateFrom
            // 
            this.btnCancelDateFrom.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnCancelDateFrom.Location = new System.Drawing.Point(136, 16);
            this.btnCancelDateFrom.Name = "btnCancelDateFrom";
            this.btnCancelDateFrom.Size = new System.Drawing.Size(21, 21);
            this.btnCancelDateFrom.TabIndex = 1;
            this.btnCancelDateFrom.Text = "+";
            this.btnCancelDateFrom.Click += new System.EventHandler(this.btnCancelDateFrom_Click);
            // 
            // dtpFilterToDate
            // 
            this.dtpFilterToDate.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            this.dtpFilterToDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpFilterToDate.Location = new System.Drawing.Point(160, 16);
            this.dtpFilterToDate.Name = "dtpFilterToDate";
            this.dtpFilterToDate.Size = new System.Drawing.Size(128, 20);
            this.dtpFilterToDate.TabIndex = 2;
            // 
            // dtpFilterFromDate
            // 
            this.dtpFilterFromDate.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            this.dtpFilterFromDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpFilterFromDate.Location = new System.Drawing.Point(8, 16);
            this.dtpFilterFromDate.Name = "dtpFilterFromDate";
            this.dtpFilterFromDate.Size = new System.Drawing.Size(128, 20);
            this.dtpFilterFromDate.TabIndex = 0;
            // 
            // meGroupBox5
            // 
            this.meGroupBox5.BackColor = System.Drawing.Color.LightSteelBlue;
            this.meGroupBox5.Controls.Add(this.cbxThreadIds);
            this.meGroupBox5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.meGroupBox5.ForeColor = System.Drawing.Color.Black;
            this.meGroupBox5.Location = new System.Drawing.Point(504, 0);
            this.meGroupBox5.Name = "meGroupBox5";
            this.meGroupBox5.Size = new System.Drawing.Size(104, 48);
            this.meGroupBox5.TabIndex = 3;
            this.meGroupBox5.TabStop = false;
            this.meGroupBox5.Text = "Thread";
            // 
            // cbxThreadIds
            // 
            this.cbxThreadIds.BackColor = System.Drawing.SystemColors.Window;
            this.cbxThreadIds.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxThreadIds.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cbxThreadIds.Location = new System.Drawing.Point(8, 16);
            this.cbxThreadIds.MaxDropDownItems = 10;
            this.cbxThreadIds.Name = "cbxThreadIds";
            this.cbxThreadIds.Size = new System.Drawing.Size(88, 21);
            this.cbxThreadIds.Sorted = true;
            this.cbxThreadIds.TabIndex = 0;
            this.cbxThreadIds.SelectedIndexChanged += new System.EventHandler(this.cbxThreadIds_SelectedIndexChanged);
            this.cbxThreadIds.Enter += new System.EventHandler(this.cbxThreadIds_Enter);
            // 
            // meGroupBox4
            // 
            this.meGroupBox4.BackColor = System.Drawing.Color.LightSteelBlue;
            this.meGroupBox4.Controls.Add(this.cbxMessageType);
            this.meGroupBox4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.meGroupBox4.ForeColor = System.Drawing.Color.Black;
            this.meGroupBox4.Location = new System.Drawing.Point(0, 0);
            this.meGroupBox4.Name = "meGroupBox4";
            this.meGroupBox4.Size = new System.Drawing.Size(80, 48);
            this.meGroupBox4.TabIndex = 0;
            this.meGroupBox4.TabStop = false;
            this.meGroupBox4.Text = "Type";
            // 
            // cbxMessageType
            // 
            this.cbxMessageType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxMessageType.Location = new System.Drawing.Point(8, 16);
            this.cbxMessageType.MaxDropDownItems = 5;
            this.cbxMessageType.Name = "cbxMessageType";
            this.cbxMessageType.Size = new System.Drawing.Size(64, 21);
            this.cbxMessageType.TabIndex = 0;
            this.cbxMessageType.SelectedIndexChanged += new System.EventHandler(this.cbxMessageType_SelectedIndexChanged);
            this.cbxMessageType.Enter += new System.EventHandler(this.cbxMessageType_Enter);
            // 
            // meGroupBox2
            // 
            this.meGroupBox2.BackColor = System.Drawing.Color.LightSteelBlue;
            this.meGroupBox2.Controls.Add(this.cbSeverityAbove);
            this.meGroupBox2.Controls.Add(this.cbxFilterSeverity);
            this.meGroupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.meGroupBox2.ForeColor = System.Drawing.Color.Black;
            this.meGroupBox2.Location = new System.Drawing.Point(80, 0);
            this.meGroupBox2.Name = "meGroupBox2";
            this.meGroupBox2.Size = new System.Drawing.Size(160, 48);
            this.meGroupBox2.TabIndex = 1;
            this.meGroupBox2.TabStop = false;
            this.meGroupBox2.Text = "Severity";
            // 
            // cbSeverityAbove
            // 
            this.cbSeverityAbove.AutoSize = true;
            this.cbSeverityAbove.Location = new System.Drawing.Point(110, 18);
            this.cbSeverityAbove.Name = "cbSeverityAbove";
            this.cbSeverityAbove.Size = new System.Drawing.Size(47, 17);
            this.cbSeverityAbove.TabIndex = 1;
            this.cbSeverityAbove.Text = ">= ?";
            this.cbSeverityAbove.UseVisualStyleBackColor = true;
            this.cbSeverityAbove.CheckedChanged += new System.EventHandler(this.cbSeverityAbove_CheckedChanged);
            // 
            // cbxFilterSeverity
            // 
            this.cbxFilterSeverity.DropDownHeight = 120;
            this.cbxFilterSeverity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxFilterSeverity.IntegralHeight = false;
            this.cbxFilterSeverity.Location = new System.Drawing.Point(8, 16);
            this.cbxFilterSeverity.MaxDropDownItems = 5;
            this.cbxFilterSeverity.Name = "cbxFilterSeverity";
            this.cbxFilterSeverity.Size = new System.Drawing.Size(96, 21);
            this.cbxFilterSeverity.TabIndex = 0;
            this.cbxFilterSeverity.SelectedIndexChanged += new System.EventHandler(this.cbxFilterSeverity_SelectedIndexChanged);
            this.cbxFilterSeverity.Enter += new System.EventHandler(this.cbxFilterSeverity_Enter);
            // 
            // meGroupBox1
            // 
            this.meGroupBox1.BackColor = System.Drawing.Color.LightSteelBlue;
            this.meGroupBox1.Controls.Add(this.cbxFilterModule);
            this.meGroupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.meGroupBox1.ForeColor = System.Drawing.Color.Black;
            this.meGroupBox1.Location = new System.Drawing.Point(246, 0);
            this.meGroupBox1.Name = "meGroupBox1";
            this.meGroupBox1.Size = new System.Drawing.Size(252, 48);
            this.meGroupBox1.TabIndex = 2;
            this.meGroupBox1.TabStop = false;
            this.meGroupBox1.Text = "Module";
            // 
            // cbxFilterModule
            // 
            this.cbxFilterModule.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxFilterModule.Location = new System.Drawing.Point(8, 16);
            this.cbxFilterModule.MaxDropDownItems = 10;
            this.cbxFilterModule.Name = "cbxFilterModule";
            this.cbxFilterModule.Size = new System.Drawing.Size(238, 21);
            this.cbxFilterModule.Sorted = true;
            this.cbxFilterModule.TabIndex = 0;
            this.cbxFilterModule.SelectedIndexChanged += new System.EventHandler(this.cbxFilterModule_SelectedIndexChanged);
            this.cbxFilterModule.Enter += new System.EventHandler(this.cbxFilterModule_Enter);
            // 
            // bpTopButtonPanel
            // 
            this.bpTopButtonPanel.BackColor = System.Drawing.Color.LightSteelBlue;
            this.bpTopButtonPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.bpTopButtonPanel.Controls.Add(this.btnAddLogPath);
            this.bpTopButtonPanel.Controls.Add(this.cbxLogPath);
            this.bpTopButtonPanel.Controls.Add(this.btnStartStop);
            this.bpTopButtonPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.bpTopButtonPanel.ForeColor = System.Drawing.Color.White;
            this.bpTopButtonPanel.Location = new System.Drawing.Point(0, 23);
            this.bpTopButtonPanel.Name = "bpTopButtonPanel";
            this.bpTopButtonPanel.Size = new System.Drawing.Size(950, 33);
            this.bpTopButtonPanel.TabIndex = 1;
            // 
            // btnAddLogPath
            // 
            this.btnAddLogPath.BackColor = System.Drawing.SystemColors.Control;
            this.btnAddLogPath.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnAddLogPath.Location = new System.Drawing.Point(376, 4);
            this.btnAddLogPath.Name = "btnAddLogPath";
            this.btnAddLogPath.Size = new System.Drawing.Size(80, 21);
            this.btnAddLogPath.TabIndex = 2;
            this.btnAddLogPath.Text = "Add Folder";
            this.btnAddLogPath.UseVisualStyleBackColor = false;
            this.btnAddLogPath.Click += new System.EventHandler(this.btnAddLogPath_Click);
            // 
            // cbxLogPath
            // 
            this.cbxLogPath.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxLogPath.Location = new System.Drawing.Point(8, 4);
            this.cbxLogPath.MaxDropDownItems = 10;
            this.cbxLogPath.Name = "cbxLogPath";
            this.cbxLogPath.Size = new System.Drawing.Size(360, 21);
            this.cbxLogPath.TabIndex = 1;
            this.cbxLogPath.SelectedIndexChanged += new System.EventHandler(this.cbxLogPath_SelectedIndexChanged);
            // 
            // btnStartStop
            // 
            this.btnStartStop.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btnStartStop.BackColor = System.Drawing.SystemColors.Control;
            this.btnStartStop.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnStartStop.Location = new System.Drawing.Point(854, 3);
            this.btnStartStop.Name = "btnStartStop";
            this.btnStartStop.Size = new System.Drawing.Size(80, 21);
            this.btnStartStop.TabIndex = 0;
            this.btnStartStop.Text = "Start/Stop";
            this.btnStartStop.UseVisualStyleBackColor = false;
            this.btnStartStop.Click += new System.EventHandler(this.btnStartStop_Click);
            // 
            // lblFeatureDesc
            // 
            this.lblFeatureDesc.BackColor = System.Drawing.Color.DarkSlateBlue;
            this.lblFeatureDesc.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblFeatureDesc.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblFeatureDesc.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFeatureDesc.ForeColor = System.Drawing.Color.White;
            this.lblFeatureDesc.Location = new System.Drawing.Point(0, 0);
            this.lblFeatureDesc.Name = "lblFeatureDesc";
            this.lblFeatureDesc.Size = new System.Drawing.Size(950, 23);
            this.lblFeatureDesc.TabIndex = 0;
            this.lblFeatureDesc.Text = "Log Viewer";
            this.lblFeatureDesc.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LogViewerMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(950, 573);
            this.Controls.Add(this.panMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LogViewerMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "LogViewerMain";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.LogViewerMain_Closing);
            this.panMain.ResumeLayout(false);
            this.panListViewPanel.ResumeLayout(false);
            this.panMessageList.ResumeLayout(false);
            this.panMsgDetail.ResumeLayout(false);
            this.panControls.ResumeLayout(false);
            this.meGroupBox6.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.panUIFilters.ResumeLayout(false);
            this.meGroupBox7.ResumeLayout(false);
            this.meGroupBox3.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.meGroupBox8.ResumeLayout(false);
            this.meGroupBox5.ResumeLayout(false);
            this.meGroupBox4.ResumeLayout(false);
            this.meGroupBox2.ResumeLayout(false);
            this.meGroupBox2.PerformLayout();
            this.meGroupBox1.ResumeLayout(false);
            this.bpTopButtonPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
#endregion

        /// <summary>
        /// OnFormShown - Processes pending window messages the first time the form is shown
        /// </summary>
        public void OnFormShown()
        {
            if(!m_ShownFirstTime)
            {
                // Pumps pending window messages once so the form can paint before further work.
                Application.DoEvents();

                m_ShownFirstTime = true;
            }
        }


        ///
        /// OnUpateTextLiterals - Replace any text on the form with localized text values
        ///
    
        public void OnUpdateTextLiterals()
        {
            ///
            /// Form Title
            ///
            this.Text = GetText(211101);

            ///
            /// Get Button Literal Text
            ///
            m_LitStart = GetText(211105);
            // Both captions are cached because the start/stop button and the folder handler switch
            // between them later.
            m_LitStop = GetText(211106);
            btnStartStop.Text = m_LitStart;

            ///
            /// Control Literal Text
            ///
            m_RemoveFilterLiteral = GetText(211120);
            // Both literals are compared against combo selections, so they must be loaded before
            // any combo box is filled.
            m_UnlimitedLiteral = GetText(211121);

            // Index 0 means ascending and index 1 means descending in
            // cbxSort_SelectedIndexChanged.
            cbxSort.Items.Add(GetText(211122));
            cbxSort.Items.Add(GetText(211123));
            // Raises cbxSort_SelectedIndexChanged, so the list starts sorted descending. Items are
            // appended here, not cleared, so calling this method a second time would duplicate
            // every choice.
            cbxSort.SelectedIndex = 1;

            // The numeric choices are read back with Int32.Parse in
            // cbxMessageLimit_SelectedIndexChanged.
            cbxMessageLimit.Items.Add("500");
            cbxMessageLimit.Items.Add("1000");
            cbxMessageLimit.Items.Add("2000");
            cbxMessageLimit.Items.Add("5000");
            cbxMessageLimit.Items.Add("10000");
            cbxMessageLimit.Items.Add("20000");
            cbxMessageLimit.Items.Add(m_UnlimitedLiteral);
            // Index 1 is "1000". Its handler sets LogManager.MaximumMessages to 1000 during
            // construction.
            cbxMessageLimit.SelectedIndex = 1;   
        }


        /// 
        /// OnLogMessageNotifyEvent - Extracts a log message and constructs a new ListView Item type variable.
        /// 
        private void OnLogMessageNotifyEvent(System.Object sender, LogMsgEventArgs args)
        {
            // Events with no arguments or no message are ignored.
            if (args != null && args.Message != null)
            {
                AddNewLogMessage(args.Message);
            }
        }

        /// <summary>
        /// Builds one list row from a message, adds it to the pending buffer, then trims the total
        /// back to MaximumMessages.
        /// </summary>
        private void AddNewLogMessage(LogMsg msg)
        {
            string instypeliteral;
            string actionLiteral;
            string locationLiteral;

            // The three message kinds fill the type, action and location columns differently: a
            // text message uses its error number and text, a web message uses its request action
            // and service name, and a UI message uses its event action and "SenderType.Sender".
            if (msg is LogTextMsg)
            {
                instypeliteral = m_LogManager.LiteralTypeMsg;
                actionLiteral = ((LogTextMsg)msg).ErrorNumber.ToString();
                locationLiteral = ((LogTextMsg)msg).TextMessage.ToString();
            }
            else if (msg is LogWebMsg)
            {
                instypeliteral = m_LogManager.LiteralTypeWeb;
                actionLiteral = ((LogWebMsg)msg).RequestAction.ToString();
                locationLiteral = ((LogWebMsg)msg).ServiceName.ToString();
            }
            else if (msg is LogUIMsg)
            {
                instypeliteral = m_LogManager.LiteralTypeUI;
                actionLiteral = ((LogUIMsg)msg).UIEventAction.ToString();
                locationLiteral = ((LogUIMsg)msg).SenderType.ToString() + "." + ((LogUIMsg)msg).Sender.ToString();
            }
            else
            {
                // Any other LogMsg subtype still gets a row, with placeholder type, action and
                // location.
                instypeliteral = "Unk";
                actionLiteral = "0";
                locationLiteral = " ";
            }

            //
            // Add the result to our ListView
            //
            ListViewItem lvItem = new ListViewItem(msg.EventTimeString);   // 5/25/2006 7:57:16 AM
            // Sub-items are added in the same order as the columns created in the constructor.
            lvItem.SubItems.Add(instypeliteral);                                // Message type
            lvItem.SubItems.Add(msg.Severity.ToString());                          // Error or Warning
            lvItem.SubItems.Add(msg.LogName.ToString());                           // Log name
            lvItem.SubItems.Add(msg.ThreadId.ToString());                          // Thread ID
            lvItem.SubItems.Add(actionLiteral);                                 // Error Number or RequestAction
            lvItem.SubItems.Add(locationLiteral);                               // Error Location extract or Service Name

            // Format the current row of the listview according to Severity level
            if (msg.Severity == SeverityType.Error)
            {
                lvItem.ForeColor = System.Drawing.Color.Red;
            }
            else if (msg.Severity == SeverityType.Warning)
            {
                lvItem.ForeColor = System.Drawing.Color.DarkOrange;
            }
            else if (msg.Severity == SeverityType.Fatal)
            {
                lvItem.ForeColor = System.Drawing.Color.Fuchsia;
            }

            // Add pointer to LogMsg object
            lvItem.Tag = msg;

            //
            // Guard against overflowing the message counter
            //
            if (m_MsgNumber < Int32.MaxValue)
            {
                // Wraps to 1 at Int32.MaxValue so the increment can never overflow.
                m_MsgNumber++;
            }
            else
            {
                m_MsgNumber = 1;
            }

            // Key example: time text "T" with counter 42 gives "T42". Keys are compared as
            // strings, so the flush order follows the text of the time, and the list view re-sorts
            // by item text when its Sorting is set.
            m_PendingNodes.Add(msg.EventTimeString + m_MsgNumber.ToString(), lvItem);

            // We've exceeded the maximum number of messages requested by the client, so delete
            // the first or last item from the list-view, depending upon the sorting direction
            // chosen.
            //
            if(m_LogManager.MaximumMessages >= 0)
            {
                // Shown rows and pending rows both count. Example with a limit of 1000: 990 shown
                // plus 11 pending gives 1001, so one row is removed. Exactly one row is removed
                // per call.
                if((m_PendingNodes.Count + lvMessages.Items.Count) > m_LogManager.MaximumMessages)
                {
                    // Ascending removes the first shown row and descending removes the last shown
                    // row. When nothing is shown yet, both branches drop the first pending entry.
                    if(lvMessages.Sorting == SortOrder.Ascending)
                    {
                        if(lvMessages.Items.Count > 0)
                            lvMessages.Items.RemoveAt(0);
                        else
                            m_PendingNodes.RemoveAt(0);
                    }
                    else
                    {
                        if(lvMessages.Items.Count > 0)
                            lvMessages.Items.RemoveAt(lvMessages.Items.Count - 1);
                        else
                            m_PendingNodes.RemoveAt(0);
                    }
                }
            }
        }

        private void lvMessages_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // With no selection the detail pane is cleared. A selected row whose Tag is not a
            // LogMsg leaves the pane unchanged.
            if (lvMessages.SelectedItems.Count >= 1)
            {
                LogMsg msg = (lvMessages.SelectedItems[0].Tag as LogMsg);   // Tag object is LogMsg type
                if(msg != null)
                {
                    // Writes the fields shared by every message first. The branches below append
                    // the fields of the specific type.
                    DisplayCommonMsgDetail(msg);
                    if (msg is LogTextMsg)
                    {
                        txtMsgDetail.AppendText(GetText(211127) + ": " + ((LogTextMsg)msg).ErrorNumber.ToString() + "\r\n");
                        txtMsgDetail.AppendText(GetText(211128) + ": " + ((LogTextMsg)msg).TextMessage.ToString() + "\r\n");
                    }
                    else if (msg is LogWebMsg)
                    {
                        txtMsgDetail.AppendText(GetText(211129) + ": " + ((LogWebMsg)msg).RequestAction.ToString() + "\r\n");
                        txtMsgDetail.AppendText(GetText(211115) + ": " + ((LogWebMsg)msg).ServiceName.ToString() + "\r\n");
                        // A Request shows its URL and parameters, a Response shows its results,
                        // and any other action adds nothing more.
                        switch(((LogWebMsg)msg).RequestAction)
                        {
                            case WebServicesEventType.Request:
                                txtMsgDetail.AppendText(GetText(211130) + ": " + ((LogWebMsg)msg).RequestURL.ToString() + "\r\n");
                                txtMsgDetail.AppendText(GetText(211131) + ": " + ((LogWebMsg)msg).RequestParams.ToString() + "\r\n");
                                break;

                            case WebServicesEventType.Response:
                                txtMsgDetail.AppendText(GetText(211132) + ": " + ((LogWebMsg)msg).Results.ToString() + "\r\n");
                                break;
                        }
                    }
                    else if (msg is LogUIMsg)
                    {
                        txtMsgDetail.AppendText(GetText(211133) + ": " + ((LogUIMsg)msg).UIEventAction.ToString() + "\r\n");
                        txtMsgDetail.AppendText(GetText(211134) + ": " + ((LogUIMsg)msg).Sender.ToString() + "\r\n");
                        txtMsgDetail.AppendText(GetText(211135) + ": " + ((LogUIMsg)msg).SenderType.ToString() + "\r\n");
                        txtMsgDetail.AppendText(GetText(211136) + ": " + ((LogUIMsg)msg).Location.ToString() + "\r\n");
                        txtMsgDetail.AppendText(GetText(211137) + ": " + ((LogUIMsg)msg).SenderParams.ToString() + "\r\n");
                    }
                }

            }
            else
            {
                txtMsgDetail.Clear();
            }
        }

        /// <summary>
        /// Clears the pane first so each selection starts from an empty pane. Callers append only
        /// after this returns.
        /// </summary>
        private void DisplayCommonMsgDetail(LogMsg msg)
        {
            txtMsgDetail.Clear();
            txtMsgDetail.AppendText(GetText(211116) + ": " + msg.EventTimeString.ToString() + "\r\n");
            txtMsgDetail.AppendText(GetText(211108) + ": " + msg.Severity.ToString() + "\r\n");
            txtMsgDetail.AppendText(GetText(211110) + ": " + msg.ThreadId.ToString() + "\r\n");
            txtMsgDetail.AppendText(GetText(211109) + ": " + msg.LogName.ToString() + "\r\n");
            txtMsgDetail.AppendText(GetText(211138) + ": " + msg.SourceLogFile.ToString() + "\r\n");
        }

        /// 
        /// OnBeginRefreshEvent - Handler for the Refresh event.  Displays a Wait cursor, suspends ListView updates and clears the pending messages
        /// 
        private void OnBeginRefreshEvent(System.Object sender, System.EventArgs args)
        {
            // BeginUpdate stops the list from repainting until the matching EndUpdate in
            // OnEndRefreshEvent. Clearing the buffer makes sure only messages from this refresh
            // get flushed.
            ShowWaitCursor();
            lvMessages.BeginUpdate();
            m_PendingNodes.Clear();
            Application.DoEvents();
        }

        private void OnEndRefreshEvent(System.Object sender, System.EventArgs args)
        {
            Application.DoEvents();
            if (m_PendingNodes.Count > 0)
            {
                // All pending rows are copied out in key order and added with one AddRange,
                // instead of one Add per message.
                ListViewItem[] lvItem = new ListViewItem[m_PendingNodes.Count];
                m_PendingNodes.Values.CopyTo(lvItem, 0);
                lvMessages.Items.AddRange(lvItem);
                lvItem = null;
            }
            // Pairs with the BeginUpdate in OnBeginRefreshEvent. If the calls are unbalanced the
            // list stays frozen.
            lvMessages.EndUpdate();
            // Emptied so rows already flushed are not added again at the next EndRefresh.
            m_PendingNodes.Clear();
            ShowDefaultCursor();
            Application.DoEvents();
            DisplayMessageCount();
        }

        private void OnRefreshAllEvent(System.Object sender, System.EventArgs args)
        {
            // The counter only has to keep keys unique within the pending buffer, so it restarts
            // once the list is emptied.
            m_MsgNumber = 0;
            lvMessages.BeginUpdate();
            lvMessages.Items.Clear();
            lvMessages.EndUpdate();
            Application.DoEvents();
            DisplayMessageCount();
        }

        private void DisplayMessageCount()
        {
            // The localized format gets the displayed row count as {0} and LogManager's cached
            // message count as {1}.
            statusBar1.Text = (string.Format(GetText(222102), lvMessages.Items.Count.ToString(), m_LogManager.CachedMessageCount.ToString()));
        }

        /// 
        /// btnStartStop_Click - Event Handler for starting or stopping the Log Manager.
        /// 
        private void btnStartStop_Click(object sender, System.EventArgs e)
        {
            ShowWaitCursor();
            Application.DoEvents();

            // The button's caption is kept in step with LogManager.Running so its next click does
            // the opposite action.
            if(!m_LogManager.Running)
            {
                m_LogManager.Startup();
                btnStartStop.Text = m_LitStop;
            }
            else
            {
                m_LogManager.Shutdown();
                btnStartStop.Text = m_LitStart;
            }

            Application.DoEvents();
            ShowDefaultCursor();
        }

        private void btnAddLogPath_Click(object sender, System.EventArgs e)
        {
            ShowWaitCursor();
            Application.DoEvents();
            FolderBrowserDialog BrowseLogPath = new FolderBrowserDialog();
            // Only existing folders can be picked.
            BrowseLogPath.ShowNewFolderButton = false;
            if (!String.IsNullOrEmpty(m_LastAddLogPathFolder))
            {
                BrowseLogPath .SelectedPath = m_LastAddLogPathFolder;
            }

            if (BrowseLogPath.ShowDialog() == DialogResult.OK)
            {
                m_LastAddLogPathFolder = BrowseLogPath.SelectedPath;
                // Duplicates are detected by exact path text. The new folder is only listed, not
                // selected, so LogFilePath changes only when the user picks it.
                if (!cbxLogPath.Items.Contains(BrowseLogPath.SelectedPath))
                {
                   cbxLogPath.Items.Add(BrowseLogPath.SelectedPath);
                }
            }
            BrowseLogPath.Dispose();
            Application.DoEvents();
            ShowDefaultCursor();
        }

        private void cbxSort_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Setting Sorting makes the list view sort rows by their item text, which is the time
            // string, compared as text.
            if(cbxSort.SelectedIndex == 0)
            {
                lvMessages.BeginUpdate();
                lvMessages.Sorting = SortOrder.Ascending;
                lvMessages.EndUpdate();
            }
            else
            {
                lvMessages.BeginUpdate();
                lvMessages.Sorting = SortOrder.Descending;
                lvMessages.EndUpdate();
            }
        }

        /// <summary>
        /// Turns a combo selection into a filter value. With nothing selected or the remove-filter
        /// literal selected it returns "", and any other item returns its text. Example: choosing
        /// the remove-filter literal in the module box sets FilterModule to "".
        /// </summary>
        private string GetGenericFilterSelection(ComboBox control)
        {
            if(control.SelectedIndex >= 0)
            {
                if(control.SelectedItem.ToString() == m_RemoveFilterLiteral)
                    return "";
                else
                    return control.SelectedItem.ToString();
            }
            else
            {
                return "";
            }
        }

        private void cbxFilterModule_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            m_LogManager.FilterModule = GetGenericFilterSelection(cbxFilterModule);
        }

        private void cbxFilterModule_Enter(object sender, System.EventArgs e)
        {
            // Each time the box gets focus its choices are rebuilt from LogManager's current
            // values, with the remove-filter literal first. The previous choice is not reselected
            // after the rebuild.
            cbxFilterModule.Items.Clear();
            cbxFilterModule.Items.Add(m_RemoveFilterLiteral);
            cbxFilterModule.Items.AddRange(m_LogManager.AvailableModules);
        }

        private void cbxFilterSeverity_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            m_LogManager.FilterSeverity = GetGenericFilterSelection(cbxFilterSeverity);
        }

        private void cbxFilterSeverity_Enter(object sender, System.EventArgs e)
        {
            cbxFilterSeverity.Items.Clear();
            cbxFilterSeverity.Items.Add(m_RemoveFilterLiteral);
            cbxFilterSeverity.Items.AddRange(m_LogManager.AvailableSeverity);
        }

        private void cbxMessageLimit_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The unlimited literal passes through GetGenericFilterSelection unchanged because
            // only the remove-filter literal is mapped to "".
            string messageLimit = "";
            messageLimit = GetGenericFilterSelection(cbxMessageLimit);
            Application.DoEvents();
            ShowWaitCursor();
            // Example: "2000" gives MaximumMessages = 2000, and the unlimited literal gives -1,
            // which AddNewLogMessage treats as no cap.
            if(messageLimit == m_UnlimitedLiteral)
                m_LogManager.MaximumMessages = -1;
            else
                m_LogManager.MaximumMessages = Int32.Parse(messageLimit);
            ShowDefaultCursor();
        }

        private void cbxMessageType_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            m_LogManager.FilterType = GetGenericFilterSelection(cbxMessageType);
            // The web and UI sub-panels appear only when the type filter equals the matching
            // LogManager literal. Both are hidden when the filter is "" or any other type.
            panWebFilters.Visible = (m_LogManager.FilterType == m_LogManager.LiteralTypeWeb);
            panUIFilters.Visible = (m_LogManager.FilterType == m_LogManager.LiteralTypeUI);
        }

        private void cbxApplication_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            m_LogManager.FilterApplicationName = GetGenericFilterSelection(cbxApplication);
        }

        private void cbxApplication_Enter(object sender, System.EventArgs e)
        {
            cbxApplication.Items.Clear();
            cbxApplication.Items.Add(m_RemoveFilterLiteral);
            cbxApplication.Items.AddRange(m_LogManager.AvailableApplications);
        }

        private void cbxMessageType_Enter(object sender, System.EventArgs e)
        {
            cbxMessageType.Items.Clear();
            cbxMessageType.Items.Add(m_RemoveFilterLiteral);
            cbxMessageType.Items.AddRange(m_LogManager.AvailableTypes);
        }

        private void cbxThreadIds_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            string threadId = "";
            try
            {
                threadId = GetGenericFilterSelection(cbxThreadIds);
            }
            catch (ArgumentNullException)
            { }
            catch (FormatException)
            { }
            catch (OverflowException)
            { }

            // The thread filter is passed to LogManager as the selected item's text.
            m_LogManager.FilterThreadId = threadId;
        }

        private void cbxThreadIds_Enter(object sender, System.EventArgs e)
        {
            // BeginUpdate and EndUpdate avoid a redraw for every added item.
            cbxThreadIds.BeginUpdate();
            cbxThreadIds.Items.Clear();
            cbxThreadIds.Items.Add(m_RemoveFilterLiteral);
            // The thread ids are copied into an object array because Items.AddRange takes
            // object[].
            object[] threadIdObjects = new object[m_LogManager.AvailableThreadIds.Length];
            m_LogManager.AvailableThreadIds.CopyTo(threadIdObjects, 0);
            cbxThreadIds.Items.AddRange(threadIdObjects);
            cbxThreadIds.EndUpdate();
            threadIdObjects = null;
        }

        private void cbxWebServiceName_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            m_LogManager.FilterWebService = GetGenericFilterSelection(cbxWebServiceName);
        }

        private void cbxWebServiceName_Enter(object sender, System.EventArgs e)
        {
            cbxWebServiceName.Items.Clear();
            cbxWebServiceName.Items.Add(m_RemoveFilterLiteral);
            cbxWebServiceName.Items.AddRange(m_LogManager.AvailableWebServices);
        }

        private void cbxFilterUIEvent_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            m_LogManager.FilterUIEvent = GetGenericFilterSelection(cbxFilterUIEvent);
        }

        private void cbxFilterUIEvent_Enter(object sender, System.EventArgs e)
        {
            cbxFilterUIEvent.Items.Clear();
            cbxFilterUIEvent.Items.Add(m_RemoveFilterLiteral);
            cbxFilterUIEvent.Items.AddRange(m_LogManager.AvailableUIEvents);
        }

        /// <summary>
        /// Toggles the lower date bound. When it is active, the filter is switched off and the
        /// picker unlocked. Otherwise the picker's value is sent to LogManager and the picker is
        /// locked, so the applied value cannot drift while the filter is on.
        /// </summary>
        private void btnCancelDateFrom_Click(object sender, System.EventArgs e)
        {
            if(m_LogManager.FilterFromDateActive)
            {
                m_LogManager.FilterFromDateActive = false;
                btnCancelDateFrom.Text = ENABLE_FILTER;
                dtpFilterFromDate.Enabled = true;
            }
            else
            {
                m_LogManager.FilterFromDate = dtpFilterFromDate.Value;
                btnCancelDateFrom.Text = CANCEL_FILTER;
                dtpFilterFromDate.Enabled = false;
            }
        }

        /// <summary>
        /// Same toggle as btnCancelDateFrom_Click, for the upper date bound.
        /// </summary>
        private void btnCancelDateTo_Click(object sender, System.EventArgs e)
        {
            if(m_LogManager.FilterToDateActive)
            {
                m_LogManager.FilterToDateActive = false;
                btnCancelDateTo.Text = ENABLE_FILTER;
                dtpFilterToDate.Enabled = true;
            }
            else
            {
                m_LogManager.FilterToDate = dtpFilterToDate.Value;
                btnCancelDateTo.Text = CANCEL_FILTER;
                dtpFilterToDate.Enabled = false;
            }
        }

        ///
        /// LoadPathEntries - Reads the configured log locations into the log path list
        ///
        private bool LoadPathEntries()
        {
            // Returns false when the LogViewerConfig section is missing, when ReadConfiguration
            // fails or when an XmlException is thrown, and logs each case. Other exception types
            // propagate to the caller, which here is the constructor.
            bool NoError = true;
            try
            {
                XmlDocument configXMLDoc = new XmlDocument();
                XmlNode configNode = ConfigurationManager.GetSection("LogViewerConfig") as XmlNode;

                
                if(configNode != null)
                {
                    m_LogViewerConfig.ConfigNode = configNode;
                    if(m_LogViewerConfig.ReadConfiguration() == false)
                    {
                        LoggingFactory.ErrorMessage(ModuleName, LoggingLevel.IMPORTANT, 0, "Unable to retrieve Log Viewer configuration: {0}", new object[] { m_LogViewerConfig.LastResult });
                        NoError = false;
                    }
                    else
                    {
                        // Cleared first, so after a successful read the list holds only configured
                        // folders.
                        cbxLogPath.Items.Clear();
                         // Get "LogLocations" System Node
                        string[] LogLocationList = m_LogViewerConfig.LogLocations;
                        if(LogLocationList != null) 
                        { 
                            foreach(string path in LogLocationList)
                            {
                                // Configured folders that do not exist on disk are skipped without
                                // any message.
                                if(System.IO.Directory.Exists(path))
                                    cbxLogPath.Items.Add(path);
                            }
                        }

                        NoError = true;
                    }
                }
                else
                {
                    LoggingFactory.WarningMessage(ModuleName, LoggingLevel.IMPORTANT, 0, "Unable to parse the LogViewerConfig node", null);
                    NoError = false;
                }
            }
            catch(System.Xml.XmlException ex)
            {
                LoggingFactory.ErrorMessage(ModuleName, LoggingLevel.IMPORTANT, 0, "XmlException loading Log Viewer config: {0}", new object[] { ex.Message });
                // The null owner lets the box show even though this runs from the constructor,
                // before the form is visible.
                MessageBox.Show(null, @"XmlException loading Log Viewer configuration. Please verify that the .config file for the application is available." , "Missing or invalid .config file", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                NoError = false;
            }

            return NoError;     // Only March forward if we have no errors
        }

        private void cbxLogPath_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // An index of -1 is ignored.
            if (cbxLogPath.SelectedIndex >= 0)
            {
                // A running manager is shut down before the path changes, and the button goes back
                // to its start caption, so the user must start reading again.
                if (m_LogManager.Running == true)
                {
                    ShowWaitCursor();
                    Application.DoEvents();
                    m_LogManager.Shutdown();
                    ShowDefaultCursor();
                    Application.DoEvents();
                    btnStartStop.Text = m_LitStart;
                }
                m_LogManager.LogFilePath = cbxLogPath.SelectedItem.ToString();
            }
        }

        ///
        /// ShowWaitCursor
        ///

        private void ShowWaitCursor()
        {
            this.Cursor = Cursors.WaitCursor;
        }

        ///
        /// ShowDefaultCursor
        ///

        private void ShowDefaultCursor()
        {
            this.Cursor = Cursors.Default;
        }

        ///
        /// GetText - Retrieves the literal text for the specified literal id
        ///
        private string GetText(int textId)
        {
            // Ids are stored as decimal-string keys: 211101 looks up "211101".
            // ResourceManager.GetString returns null when no key matches.
            return m_ResourceManager.GetString(textId.ToString());
        }

        private void LogViewerMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Shutdown is called on every close, whether or not the manager is running. The close
            // is never cancelled.
            m_LogManager.Shutdown();
        }

        private void cbSeverityAbove_CheckedChanged(object sender, System.EventArgs e)
        {
            // The "and above" flag is sent on its own and is independent of the severity choice.
            m_LogManager.FilterSeverityAndAbove = cbSeverityAbove.Checked;
        }
    }

}
