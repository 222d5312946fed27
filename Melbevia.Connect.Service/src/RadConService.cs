/*
 * Hosts the connection engine either as a Windows service or, when the first command-line argument
 * is /debug, inside a small desktop window. Main first configures logging from the log4net section
 * of the application config, then chooses a mode. In service mode the service control manager
 * calls OnStart and OnStop. In debug mode Main calls them directly and runs the window until it
 * closes. Both methods log any failure with its chain of inner-exception messages. The static
 * _isService flag decides whether a start failure is rethrown or shown in a message box.
 */
using System;
using System.Configuration;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Melbevia.Platform.Configuration;
using Melbevia.Platform.Logging;
using Melbevia.Platform.Logging.Log4Net;

namespace Melbevia.Connect.Service
{
  using System.ServiceProcess;
  using System.ComponentModel;

  public class RadConService : System.ServiceProcess.ServiceBase
  {
    #region Fields

    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Set only by Main in service mode; OnStart reads it to choose between rethrowing a start
    /// failure and showing a message box.
    /// </summary>
    private static bool _isService = false;
    /// <summary>
    /// Holds the debug-mode instance so the static FormClosing handler can stop it.
    /// </summary>
    private static RadConService _service;

    /// <summary>
    /// Created in OnStart; it stays null if the constructor throws, and OnStop checks for that
    /// before stopping.
    /// </summary>
    private MelbeviaConnect _melbeviaConnect;

    private ILogger _logger;

    #endregion Fields

    #region Methods

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.ServiceName = "Service1";
    }

    public RadConService()
    {
      InitializeComponent();
    }

    private static void Main()
    {
      // Stays empty when the config has no log4net section, so the configurator never receives
      // null.
      string log4NetSectionNode = string.Empty;
      XmlNode nodeLog4Net = System.Configuration.ConfigurationManager.GetSection("log4net") as XmlNode;
      if (nodeLog4Net != null)
      {
        log4NetSectionNode = nodeLog4Net.OuterXml;
      }

      var log4Configurator = new Log4NetLoggingConfigurator(log4NetSectionNode);
      // Logging is set up before either mode starts, so errors from OnStart and OnStop can be
      // logged.
      LoggingFactory.InitializeLogging("LoggingPlatform", "Melbevia.Platform.Logging.Log4Net.Log4NetLoggingProvider", log4Configurator);

      string[] args = Environment.GetCommandLineArgs();
      // Index 0 holds the executable path, so args[1] is the first switch; ToLower makes the match
      // case-insensitive, so "/DEBUG" also selects debug mode.
      if (args.Length > 1 && args[1].ToLower() == "/debug")
      {
        DebugWindow debugWindow = new DebugWindow();
        RadConService service = new RadConService();
        _service = service;
        debugWindow.FormClosing += debugWindow_FormClosing;

        try
        {
          // This runs on the UI thread before the window is shown, so a slow start delays the
          // window.
          service.OnStart(Environment.GetCommandLineArgs());

          // Blocks until the debug window is closed.
          Application.Run(debugWindow);
        }
        finally
        {
          // Runs even when OnStart or the message loop throws, unless FormClosing already stopped
          // the service.
          if (_service != null)
          {
            service.OnStop();
          }
        }
      }
      else
      {
        _isService = true;

        ServiceBase[] ServicesToRun;
        ServicesToRun = new ServiceBase[] { new RadConService() };
        // Blocks until the service control manager has stopped every service in the array.
        System.ServiceProcess.ServiceBase.Run(ServicesToRun);
      }
    }

    private static void debugWindow_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (_service != null)
      {
        ((DebugWindow)sender).Text = "Shutting Down...";
        RadConService service = _service;
        _service = null;
        service.OnStop();
      }
    }

    protected override void OnStart(string[] args)
    {
      try
      {
        _melbeviaConnect = new MelbeviaConnect();
        _melbeviaConnect.Start();

      }
      catch (Exception ex)
      {
        StringBuilder sb = new StringBuilder(200);
        // Collects only the inner messages, because the outer message is added separately; for an
        // outer "A" wrapping "B" wrapping "C", sb becomes "BC" and the final text reads "Message=A
        // BC".
        Exception currentException = ex.InnerException;
        while (currentException != null)
        {
          sb.Append(currentException.Message);
          currentException = currentException.InnerException;
          Log.Error(sb.ToString().Trim('{', '}'));
        }

        string exceptionMessage = string.Format("Exception thrown from OnStart: Type={0}, Message={1} {2}", ex.GetType().Name, ex.Message, sb.ToString());

        Log.Error(exceptionMessage);
        if (!_isService)
        {
          MessageBox.Show(exceptionMessage, "Error during OnStart", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        else
        {
          // An exception from OnStart makes the service control manager report that the service
          // failed to start.
          throw new InvalidOperationException(exceptionMessage);
        }
      }
    }

    protected override void OnStop()
    {
      try
      {
        if (_melbeviaConnect != null)
        {
          _melbeviaConnect.Stop();
        }
      }
      catch (Exception ex)
      {
        // Failures while stopping are only logged, never rethrown or shown.
        StringBuilder sb = new StringBuilder(200);
        Exception currentException = ex.InnerException;
        while (currentException != null)
        {
          sb.Append(currentException.Message);
          currentException = currentException.InnerException;
          Log.Error(sb.ToString().Trim('{', '}'));
        }

        string exceptionMessage = string.Format("Exception thrown from OnStop: Type={0}, Message={1} {2}", ex.GetType().Name, ex.Message, sb.ToString());

        Log.Error(exceptionMessage); ;
      }
    }

    #endregion Methods

    #region Properties

    /// <summary>
    /// Creates the logger on first use, which always comes after Main has initialized
    /// LoggingFactory.
    /// </summary>
    private ILogger Log
    {
      get
      {
        if (_logger == null)
        {
          _logger = LoggingFactory.GetLogger();
        }
        return _logger;
      }
    }

    #endregion Properties
  }
}
