/*
 * Runs as a Windows service that hosts one WCF endpoint on localhost over a BasicHttpBinding and
 * hands every received event to a handler chosen from app settings. With the default "queue"
 * strategy, OnStart loads the workstation message queue saved on disk, or builds an empty one of
 * the configured size, and starts a processor that drains it. With "direct", it builds a pool of
 * datastore accessors for the handler. The chosen objects are kept in m_strategySpecificState so
 * that OnStop can signal the quit event, stop the processor and save the queue. Binding and
 * throttle values come from configuration, fall back to the constants below, and are traced.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Threading;
using System.Collections.Concurrent;

using Obvilix.Console.EventReceiverWebService;
using Obvilix.Common.FirewallConfig;
using Obvilix.Console.Common;
using Obvilix.Server.Common;

namespace Obvilix.Console.EventReceiver
{
  /// <summary>
  /// Service object run by ServiceBase.Run; all setup happens in OnStart and all teardown in
  /// OnStop.
  /// </summary>
  public class EventReceiverWcfHost : ServiceBase
  {
#pragma warning disable 0414
    /// <summary>
    /// 5 * 1024 * 1024 = 5,242,880 bytes; these binding sizes apply only when no
    /// "SoapEventReceiverBinding" is configured.
    /// </summary>
    private const int m_Default_Binding_MaxBufferSize = 5 * 1024 * 1024;
    private const long m_Default_Binding_MaxBufferPoolSize = 5 * 1024 * 1024;
    private const long m_Default_Binding_MaxReceivedMessageSize = 5 * 1024 * 1024;
    private const int m_Default_Binding_MaxStringContentLength = 5 * 1024 * 1024;
    /// <summary>
    /// Used only when the host description has no ServiceThrottlingBehavior of its own.
    /// </summary>
    private const int m_Default_Throttle_MaxConcurrentCalls = 16;
    private const int m_Default_Throttle_MaxConcurrentSessions = 10;
    private const int m_Default_Throttle_MaxConcurrentInstances = Int32.MaxValue;
#pragma warning restore 0414
    /// <summary>
    /// Used only when the port cannot be read from ServerConfig.
    /// </summary>
    private const int m_Default_Binding_Port_Number = 7752;
    private static readonly System.Text.Encoding m_Default_Binding_TextEncoding = System.Text.Encoding.UTF8;
    /// <summary>
    /// Plain string concatenation, so no path separator is inserted between ServerConfigPath and
    /// the file name.
    /// </summary>
    private static readonly string m_Default_QueueFilePath = ServerConstants.ServerConfigPath + @"EventReceiverQueue.bin";

    /// <summary>
    /// Null until OnStart constructs the host; OnStart's catch and OnStop both test or use it.
    /// </summary>
    private ServiceHost m_ServiceHost;
    /// <summary>
    /// Holds a QueueStrategyState or a GenericStrategyState; OnStop picks its shutdown path from
    /// the runtime type.
    /// </summary>
    private Object m_strategySpecificState;
    private Tracing m_tracer;
    private System.ComponentModel.IContainer components;

    public EventReceiverWcfHost()
    {
      InitializeComponent();
      // CanStop lets the service control manager send Stop; AutoLog makes ServiceBase write start
      // and stop entries to the event log.
      this.CanStop = true;
      this.AutoLog = true;
      m_ServiceHost = null;
      m_tracer = new Tracing("CoreConsole", "EventReceiverWcfHost");
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// This name is also the registry key ChangeStartTypeIfWindows10 opens and the name Program
    /// passes to ServiceController, so it has to match the installer's ServiceName.
    /// </summary>
    private void InitializeComponent()
    {
      this.ServiceName = "Obvilix Core 3 Event Receiver";
    }

    /// <summary>
    /// Any failure is traced and rethrown, so the service does not report Running if the host
    /// never opened.
    /// </summary>
    protected override void OnStart(string[] args)
    {
      m_tracer.TraceLogInfo("Starting Obvilix Event Receiver", true);

      try
      {
        base.OnStart(args);

        // Runs before anything is hosted; its own failures are only traced.
        ChangeStartTypeIfWindows10();

        BasicHttpBinding binding = CreateBinding();
        EventReceiver service = new EventReceiver();

        IEventReceiverContract msgHandler = null;
        MessageHandlerStategy messageHandlerStrategy = GetMessageHandlerStrategy();
        // Every value except "direct", including the default "queue", takes the queue path.
        if (messageHandlerStrategy != MessageHandlerStategy.direct)
        {
          // Get the queue size
          int queueSize = this.GetMessageQueueSize();
          QueueStrategyState qState = new QueueStrategyState();

          // Check if the workstation message queue needs to be loaded from disk.
          qState.Queue = WorkstationMessageQueue.Load(m_Default_QueueFilePath);

          // if it is null, creat a new one,
          if (qState.Queue == null)
          {
            m_tracer.Trace("Could not read Event Receiver message queue.  Using empty queue.");
            qState.Queue = new WorkstationMessageQueue(queueSize);
          }
          qState.Processor = new MessageQueueProcessor(qState.Queue);
          qState.QuitEvent = new AutoResetEvent(false);

          // Remember the strategy specific state for shutdown processing.
          m_strategySpecificState = qState;

          // The processor is running before the host opens, so events enqueued by the first calls
          // are drained.
          qState.Processor.StartProcessingMessages();
          // The handler gets the same quit event that OnStop sets.
          msgHandler = new EventReceiverWebService.EventReceiver(qState.Queue, qState.QuitEvent);
        }
        else
        {
          GenericStrategyState gState = new GenericStrategyState();
          gState.QuitEvent = new AutoResetEvent(false);
          m_strategySpecificState = gState;

          // Get the number of datastore accessors.
          int maxDataStoreAccessors = this.GetMaxDataStoreAccessors();

          // Create a pool of Datastore Accessors
          DataStorePool pool = new DataStorePool(maxDataStoreAccessors);

          msgHandler = new EventReceiverWebService.EventReceiverDirectToDb(gState.QuitEvent,pool);
        }

        // ServiceHost(object, Uri[]) serves this one instance for every call, so all requests
        // share the same handler, queue or pool.
        EventReceiverImpl impl = new EventReceiverImpl(service, msgHandler);

        string baseAddress = GetEventReceiverUri();
        Uri URI = new Uri(baseAddress);
        Uri[] URIs = { URI };
        m_ServiceHost = new ServiceHost(impl, URIs);
        m_ServiceHost.AddServiceEndpoint(typeof(IEventReceiverContract), binding, baseAddress);

        // Must come before Open, because WCF applies the description's behaviors when the host
        // opens.
        AdjustThrottle();
        m_ServiceHost.Open();
      }
      catch (Exception ex)
      {
        m_tracer.Error("Got exception in EventReceiverWcfHost::OnStart().", ex);
        // The service control manager calls no OnStop after a failed start, so the host is
        // aborted and what was started is stopped and the queue saved here.
        if (m_ServiceHost != null)
        {
          m_ServiceHost.Abort();
        }
        OnStop();
        throw;
      }
    }

    protected override void OnStop()
    {
      m_tracer.TraceLogInfo("Stopping Obvilix Event Receiver",true);

      try
      {
        // A null state also fails this test and goes to the else branch.
        if (m_strategySpecificState is QueueStrategyState)
        {
          QueueStrategyState qState = m_strategySpecificState as QueueStrategyState;
          qState.QuitEvent.Set();

          // The host is closed before saving so no events are enqueued while or after the queue
          // is written.
          if (m_ServiceHost != null)
          {
            m_ServiceHost.Close();
          }

          // Stopped after the host closes and before Save, so the queue is neither filled nor
          // drained while it is written.
          qState.Processor.StopProcessingMessages();

          // Save message queue to disk.
          WorkstationMessageQueue.Save(qState.Queue, m_Default_QueueFilePath);
        }
        else
        {
          GenericStrategyState gState = m_strategySpecificState as GenericStrategyState;
          gState.QuitEvent.Set();
        }

        m_ServiceHost.Close();
      }
      catch (Exception ex)
      {
        m_tracer.Error("Got exception in EventReceiverWcfHost::OnStop().",ex);
      }
    }

    /// <summary>
    /// State of the queue strategy, built in OnStart and torn down in OnStop.
    /// </summary>
    private class QueueStrategyState
    {
      public WorkstationMessageQueue Queue { get; set; }
      public MessageQueueProcessor Processor { get; set; }
      public AutoResetEvent QuitEvent { get; set; }
    }
    private class GenericStrategyState
    {
      public AutoResetEvent QuitEvent { get; set; }
    }
    /// <summary>
    /// Enum.Parse is called without ignoreCase, so the setting must be exactly "queue" or "direct".
    /// </summary>
    private enum MessageHandlerStategy
    {
      queue,
      direct
    }


    /// <summary>
    /// On an OS whose major version is 10 or more, writes DelayedAutostart = 1 as a DWORD under
    /// this service's key in HKLM, which makes an automatic service start delayed. Opening the key
    /// for write needs sufficient rights; any exception, including a missing key, is only traced
    /// and startup continues.
    /// </summary>
    private void ChangeStartTypeIfWindows10()
    {
      try
      {
        System.Version osVersion = System.Environment.OSVersion.Version;
        m_tracer.Trace("In OnAfterInstall osVersion: " + osVersion.ToString());

        if (osVersion.Major >= 10)
        {
          using (Microsoft.Win32.RegistryKey serviceInfoKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\" + ServiceName, true))
          {
            serviceInfoKey.SetValue("DelayedAutostart", 1, RegistryValueKind.DWord);
          }
        }
      }
      catch (Exception Ex)
      {
        m_tracer.Trace("Could not set delayed start for event receiver service. Error: " + Ex.Message);
      }
    }
 
    private string GetEventReceiverUri()
    {
      string address = string.Empty;
      try
      {
        // Any failure reading ServerConfig falls back to m_Default_Binding_Port_Number.
        address = string.Format("http://localhost:{0}/ObvilixService/EventReceiver", Obvilix.Server.Common.ServerConfig.Instance.SoapComm.EventReceiverPort);
      }
      catch(Exception e)
      {
        m_tracer.Warning(string.Format("Unable to read configuration file, using default port: {0} (Exception message: {1}", m_Default_Binding_Port_Number, e.Message));
        address = string.Format("http://localhost:{0}/ObvilixService/EventReceiver", m_Default_Binding_Port_Number);
      }
      return address;
    }

    private BasicHttpBinding CreateBindingWithDefaultConfiguration()
    {
      BasicHttpBinding binding = new BasicHttpBinding();

      binding.MaxBufferSize = m_Default_Binding_MaxBufferSize;
      binding.MaxBufferPoolSize = m_Default_Binding_MaxBufferPoolSize;
      binding.MaxReceivedMessageSize = m_Default_Binding_MaxReceivedMessageSize;
      binding.ReaderQuotas.MaxStringContentLength = m_Default_Binding_MaxStringContentLength;
      binding.TextEncoding = m_Default_Binding_TextEncoding;

      return binding;
    }

    private BasicHttpBinding CreateBinding()
    {
      // Step 1: Attempt to create the binding.
      BasicHttpBinding binding = null;
      try
      {
        // Reads the named binding from the configuration file; only KeyNotFoundException is caught
        // here, so any other error reaches OnStart's catch.
        binding = new BasicHttpBinding("SoapEventReceiverBinding");
      }
      catch (KeyNotFoundException)
      {
        m_tracer.Warning("Obvilix Event Receiver binding was not configured.  Using default values.");
        binding = CreateBindingWithDefaultConfiguration();
      }

      // Step 2: Save the binding config values to the tracing so that it can be inspected post mortem.
      m_tracer.Trace(string.Format("binding using MaxBufferSize: {0}", binding.MaxBufferSize.ToString()));
      m_tracer.Trace(string.Format("binding using MaxBufferPoolSize: {0}", binding.MaxBufferPoolSize.ToString()));
      m_tracer.Trace(string.Format("binding using MaxReceivedMessageSize: {0}", binding.MaxReceivedMessageSize.ToString()));
      m_tracer.Trace(string.Format("binding using ReaderQuotas.MaxStringContentLength: {0}", binding.ReaderQuotas.MaxStringContentLength.ToString()));
      m_tracer.Trace(string.Format("binding using TextEncoding: {0}", binding.TextEncoding.ToString()));
      return binding;
    }

    private void AdjustThrottle()
    {
      // A throttle from configuration is kept unchanged and only traced; the defaults are added
      // only when none is present.
      ServiceThrottlingBehavior throttle = m_ServiceHost.Description.Behaviors.Find<ServiceThrottlingBehavior>();
      if (null == throttle)
      {
        m_tracer.Trace("Obvilix Event Receiver throttling was not configured.  Using default values.");
        throttle = new ServiceThrottlingBehavior();
        throttle.MaxConcurrentCalls = m_Default_Throttle_MaxConcurrentCalls;
        throttle.MaxConcurrentInstances = m_Default_Throttle_MaxConcurrentInstances;
        throttle.MaxConcurrentSessions = m_Default_Throttle_MaxConcurrentSessions;
        m_ServiceHost.Description.Behaviors.Add(throttle);
      }

      m_tracer.Trace(string.Format("throttle using MaxConcurrentCalls: {0}", throttle.MaxConcurrentCalls.ToString()));
      m_tracer.Trace(string.Format("throttle using MaxConcurrentInstances: {0}", throttle.MaxConcurrentInstances.ToString()));
      m_tracer.Trace(string.Format("throttle using MaxConcurrentSessions: {0}", throttle.MaxConcurrentSessions.ToString()));
    }


    private MessageHandlerStategy GetMessageHandlerStrategy()
    {
      MessageHandlerStategy handlerStrategy = MessageHandlerStategy.queue;

      // A missing key gives null, which makes Enum.Parse throw; an unknown name throws too, and
      // both keep the default "queue".
      string handlerStragegyAsString = System.Configuration.ConfigurationManager.AppSettings.Get("MessageHandlerStrategy");
      try
      {
        handlerStrategy = (MessageHandlerStategy)Enum.Parse(typeof(MessageHandlerStategy), handlerStragegyAsString);
      }
      catch (Exception)
      {
        m_tracer.Trace("Message handling strategy not defined.  Using default: " + handlerStrategy.ToString());
      }
      return handlerStrategy;
    }

    /// <summary>
    /// Returns the "MaxDataStoreAccessors" setting when it parses to a positive number, otherwise
    /// 1: "4" gives 4, "0" or "-2" give 1, and a missing or non-numeric value throws in int.Parse
    /// and gives 1.
    /// </summary>
    private int GetMaxDataStoreAccessors()
    {
      int maxDataStoreAccessorsAsInt = 1;

      string maxDataStoreAccessorsAsString = System.Configuration.ConfigurationManager.AppSettings.Get("MaxDataStoreAccessors");
      try
      {
        int accessors = int.Parse(maxDataStoreAccessorsAsString);
        if (accessors > 0)
        {
          maxDataStoreAccessorsAsInt = accessors;
        }
        else
        {
          m_tracer.Trace("Number of datastore accessors out of bounds.  Using default: " + maxDataStoreAccessorsAsInt.ToString());
        }
      }
      catch (Exception)
      {
        m_tracer.Trace("Number of datastore accessors not defined.  Using default: " + maxDataStoreAccessorsAsInt.ToString());
      }
      return maxDataStoreAccessorsAsInt;
    }

    /// <summary>
    /// int.TryParse sets queueSize to 0 when parsing fails, so a missing or non-numeric setting
    /// takes the out-of-bounds branch: "abc" gives 0 and then 1000, "500" gives 500, "-5" gives
    /// 1000.
    /// </summary>
    private int GetMessageQueueSize()
    {
      int maxQueueSizeAsInt = 1000;
      string maxQueueSizeAsString = System.Configuration.ConfigurationManager.AppSettings.Get("MessageQueueSize");

      try
      {
        int queueSize = 1000;
        int.TryParse(maxQueueSizeAsString, out queueSize);
        if (queueSize > 0)
        {
          maxQueueSizeAsInt = queueSize;
        }
        else
        {
          m_tracer.Trace("In EventReceiverWcfHost::GetMessageQueueSize. Number of message queue size is out of bounds. Using default: " + maxQueueSizeAsInt.ToString());
        }
      }
      catch (Exception e)
      {
        m_tracer.Trace("Got exception in EventReceiverWcfHost::GetMessageQueueSize.Number of message queue size not defined. Using default: " + maxQueueSizeAsInt.ToString(),e);
      }
      return maxQueueSizeAsInt;
    }

  }
}
