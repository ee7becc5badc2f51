/*
 * Defines the object tree that a power-save policy is read from and written to as XML with
 * XmlSerializer. PowerSaveConfigSettings holds a product version and one Policy, which holds power
 * schedules, energy-cost periods and a nested tree of configuration settings. Scalar values marked
 * XmlAttribute become attributes, while object-valued public fields become child elements, so each
 * settings class maps to one element. Constructors and field initializers fill in defaults and
 * create each child object, so a new tree has no null branches. On reading, XmlSerializer
 * constructs each object first and then overwrites only what the XML contains, so absent
 * attributes and elements keep these defaults.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Resources;

namespace Obvilix.Console.MMC
{
	/// <summary>
	/// Top of this tree; both fields are created by initializers, so the empty constructor still
	/// yields a full default policy. XmlSerializer does not need the Serializable attribute; it
	/// reads the public members and the public parameterless constructor.
	/// </summary>
	[Serializable]
	public class PowerSaveConfigSettings
	{
		/// <summary>
		/// Written as a child element that carries the Version attribute.
		/// </summary>
		public ProductVersion ProductInfo = new ProductVersion();
		public Policy Policy = new Policy();

		#region ConstructorDestructor

		public PowerSaveConfigSettings()
		{
		}

		#endregion

	}

	[Serializable]
	public class ProductVersion
	{
		[XmlAttribute()]
		public String Version
		{
			get;
			set;
		}

		#region ConstructorDestructor

		public ProductVersion()
		{
			// When XML is read, a Version attribute in the file replaces this value; a file
			// without one ends up showing this constant rather than whatever wrote the file.
			Version = PowerSaveConstants.AssemblyVersion;
		}

		#endregion

	}

	[Serializable]
	public class Policy
	{
		[XmlAttribute()]
		public int Id
		{
			get;
			set;
		}
		[XmlAttribute()]
		public string Name
		{
			get;
			set;
		}
		[XmlAttribute()]
		public long Timestamp
		{
			get;
			set;
		}
		[XmlAttribute()]
		public String ServerId
		{
			get;
			set;
		}

		/// <summary>
		/// Written as a child element with one element per event; the XmlInclude list on PowerEvent
		/// lets subclass instances sit here, tagged with xsi:type so they come back as the same
		/// subclass.
		/// </summary>
		public List<PowerEvent> PowerSchedules = new List<PowerEvent>();
		public ConfigurationSettings ConfigurationSettings = new ConfigurationSettings();
		public List<EnergyCostEvent> EnergyCosts = new List<EnergyCostEvent>();

		#region ConstructorDestructor

		/// <summary>
		/// Empty strings rather than null, because XmlSerializer omits an attribute whose value is
		/// null; with these defaults a new policy writes Name and ServerId as empty attributes.
		/// </summary>
		public Policy()
		{
			Id = 0;
			Name = "";
			Timestamp = 0;
			ServerId = "";
		}

		#endregion

		#region HelperFunctions

		/// <summary>
		/// Appends without checking for duplicates or null; the order of calls is the order of the
		/// elements in the saved XML.
		/// </summary>
		public void AddEnergyCostEvent(EnergyCostEvent EnergyCostEvent)
		{
			EnergyCosts.Add(EnergyCostEvent);
		}
		
		/// <summary>
		/// Same append rule as AddEnergyCostEvent, applied to PowerSchedules.
		/// </summary>
		public void AddPowerEvent(PowerEvent PowerEvent)
		{
			PowerSchedules.Add(PowerEvent);
		}
	
		#endregion

	}

	/// <summary>
	/// XmlInclude registers each subclass with XmlSerializer, so a PowerEvent-typed slot can hold
	/// and round-trip the three subclasses; serializing a subclass that is not listed here throws.
	/// </summary>
	[Serializable()]
	[XmlInclude(typeof(ShutdownPowerEvent))]
	[XmlInclude(typeof(DynamicPowerEvent))]
	[XmlInclude(typeof(AdvancePowerEvent))]
	public class PowerEvent
	{
		[XmlAttribute()]
		public int Id
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int EventId
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int StartTime
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int Weekdays
		{
			get;
			set;
		}
		[XmlAttribute()]
		public String Note
		{
			get;
			set;
		}
		/// <summary>
		/// Each subclass constructor sets this after the base constructor runs, but as an attribute
		/// it is also overwritten by the XML value, so after reading it reflects the file rather
		/// than the runtime class.
		/// </summary>
		[XmlAttribute()]
		public PowerEventType EventType
		{
			get;
			set;
		}
		[XmlAttribute()]
		public bool Wakeup
		{
			get;
			set;
		}

		#region ConstructorDestructor
		
		/// <summary>
		/// EventId is not set here and stays at its default of 0.
		/// </summary>
		public PowerEvent()
		{
			Id = 0;
			StartTime = 0;
			Weekdays = 0;
			Note = "";

			EventType = PowerEventType.Event_Shutdown;
			Wakeup = false;
		}

		#endregion
	}

	[Serializable()]
	public class ShutdownPowerEvent : PowerEvent
	{
		#region ConstructorDestructor

		public ShutdownPowerEvent()
		{
			// Repeats the base default, so a ShutdownPowerEvent differs from a plain PowerEvent
			// only by its xsi:type in XML.
			EventType = PowerEventType.Event_Shutdown;
		}

		#endregion
	}

	[Serializable()]
	public class DynamicPowerEvent : PowerEvent
	{
		[XmlAttribute()]
		public int MonitorOffTimeout
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int PowerOffTimeout
		{
			get;
			set;
		}
		[XmlAttribute()]
		public ComputerState PowerOffAction
		{
			get;
			set;
		}

		#region ConstructorDestructor
		
		public DynamicPowerEvent()
		{
			// Runs after the base constructor and replaces its EventType; both timeouts stay 0.
			EventType = PowerEventType.Event_Dynamic;
			PowerOffAction = ComputerState.State_StandBy;
		}
	
		#endregion
	}

	[Serializable()]
	public class AdvancePowerEvent : PowerEvent
	{
		[XmlAttribute()]
		public bool MonitorAfterKeyboardMouse
		{
			get;
			set;
		}

		/// <summary>
		/// Child elements whose own constructors supply defaults, so an event read from XML without
		/// them still has both objects.
		/// </summary>
		public TimeoutActions TimeoutActions = new TimeoutActions();
		public InactivityDefinitions InactivityDefinitions = new InactivityDefinitions();

		#region ConstructorDestructor
		
		public AdvancePowerEvent()
		{
			EventType = PowerEventType.Event_Advanced;
			MonitorAfterKeyboardMouse = false;
		}
	
		#endregion
	}

	[Serializable()]
	public class TimeoutActions
	{
		/// <summary>
		/// A grouping element with no attributes; each initializer gives its setting that class's
		/// defaults.
		/// </summary>
		public MonitorOffSetting MonitorOffSetting = new MonitorOffSetting();
		public DiskOffSetting DiskOffSetting = new DiskOffSetting();
		public PowerOffSetting PowerOffSetting = new PowerOffSetting();
	}

	[Serializable()]
	public class MonitorOffSetting
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int PluggedTimeout
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int BatteryTimeout
		{
			get;
			set;
		}

		#region ConstructorDestructor
		
		public MonitorOffSetting()
		{
			// Starts enabled, unlike DiskOffSetting.
			Enabled = true;
			PluggedTimeout = 0;
			BatteryTimeout = 0;
		}
	
		#endregion
	}

	[Serializable()]
	public class DiskOffSetting
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int PluggedTimeout
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int BatteryTimeout
		{
			get;
			set;
		}

		#region ConstructorDestructor
		
		public DiskOffSetting()
		{
			Enabled = false;
			PluggedTimeout = 0;
			BatteryTimeout = 0;
		}
	
		#endregion
	}

	[Serializable()]
	public class PowerOffSetting
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int PluggedTimeout
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int BatteryTimeout
		{
			get;
			set;
		}
		[XmlAttribute()]
		public bool DefaultEnabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public ComputerState PowerOffAction
		{
			get;
			set;
		}

		#region ConstructorDestructor
		
		/// <summary>
		/// The only timeout class with a nonzero default: BatteryTimeout starts at 5 while
		/// PluggedTimeout is 0, and a file that omits BatteryTimeout keeps the 5.
		/// </summary>
		public PowerOffSetting()
		{
			Enabled = true;
			PluggedTimeout = 0;
			BatteryTimeout = 5;
			DefaultEnabled = true;
			PowerOffAction = ComputerState.State_StandBy;
		}
	
		#endregion
	}

	[Serializable()]
	public class InactivityDefinitions
	{
		/// <summary>
		/// Another grouping element; disk and CPU usage start enabled, network usage starts
		/// disabled, and every percentage and Interval starts at 0.
		/// </summary>
		public DiskUsageSetting DiskUsageSetting = new DiskUsageSetting();
		public CpuUsageSetting CpuUsageSetting = new CpuUsageSetting();
		public NetworkUsageSetting NetworkUsageSetting = new NetworkUsageSetting();
	}

	[Serializable()]
	public class DiskUsageSetting
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int PluggedPercentage
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int BatteryPercentage
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int Interval
		{
			get;
			set;
		}

		#region ConstructorDestructor
		
		public DiskUsageSetting()
		{
			Enabled = true;
			PluggedPercentage = 0;
			BatteryPercentage = 0;
			Interval = 0;
		}
	
		#endregion
	}

	[Serializable()]
	public class CpuUsageSetting
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int PluggedPercentage
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int BatteryPercentage
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int Interval
		{
			get;
			set;
		}

		#region ConstructorDestructor

		public CpuUsageSetting()
		{
			Enabled = true;
			PluggedPercentage = 0;
			BatteryPercentage = 0;
			Interval = 0;
		}

		#endregion
	}

	[Serializable()]
	public class NetworkUsageSetting
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int PluggedPercentage
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int BatteryPercentage
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int Interval
		{
			get;
			set;
		}

		#region ConstructorDestructor
		
		public NetworkUsageSetting()
		{
			// The only usage check disabled by default.
			Enabled = false;
			PluggedPercentage = 0;
			BatteryPercentage = 0;
			Interval = 0;
		}
	
		#endregion
	}

	[Serializable()]
	public class ConfigurationSettings
	{
		/// <summary>
		/// Groups the five setting areas; each is its own child element, created here so none is
		/// null.
		/// </summary>
		public ApplicationControl ApplicationControl = new ApplicationControl();
		public WindowsPowerOptions WindowsPowerOptions = new WindowsPowerOptions();
		public HardwareSettings HardwareSettings = new HardwareSettings();
		public UserExperience UserExperience = new UserExperience();
		public Administrator Administrator = new Administrator();
	}

	[Serializable()]
	public class ApplicationControl
	{
		[XmlAttribute()]
		public bool CriticalProgramsEnabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public bool IgnoredProgramsEnabled
		{
			get;
			set;
		}

		/// <summary>
		/// Each list is written as a child element with one element per program; the two Enabled
		/// attributes above are stored apart from the lists.
		/// </summary>
		public List<CriticalProgram> CriticalPrograms = new List<CriticalProgram>();
		public List<IgnoredProgram> IgnoredPrograms = new List<IgnoredProgram>();

		#region ConstructorDestructor

		public ApplicationControl()
		{
			CriticalProgramsEnabled = false;
			IgnoredProgramsEnabled = false;
		}

		#endregion
	}

	[Serializable()]
	public class CriticalProgram
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public String Name
		{
			get;
			set;
		}
		[XmlAttribute()]
		public bool PowerManageOnMonitor
		{
			get;
			set;
		}

		#region ConstructorDestructor

		public CriticalProgram()
		{
			Enabled = false;
			Name = "";
			// The entry starts disabled, yet PowerManageOnMonitor starts true.
			PowerManageOnMonitor = true;
		}

		#endregion
	}

	[Serializable()]
	public class IgnoredProgram
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public String Name
		{
			get;
			set;
		}

		#region ConstructorDestructor

		public IgnoredProgram()
		{
			Enabled = false;
			Name = "";
		}

		#endregion
	}

	[Serializable()]
	public class WindowsPowerOptions
	{
		public OverrideWindowsPowerOptions OverrideWindowsPowerOptions = new OverrideWindowsPowerOptions();
		public ResumePasswordChallenge ResumePasswordChallenge = new ResumePasswordChallenge();
		public LogoffBeforePowerOff LogoffBeforePowerOff = new LogoffBeforePowerOff();
	}

	[Serializable()]
	public class OverrideWindowsPowerOptions
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}

		#region ConstructorDestructor

		public OverrideWindowsPowerOptions()
		{
			Enabled = true;
		}

		#endregion
	}

	[Serializable()]
	public class ResumePasswordChallenge
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}

		#region ConstructorDestructor

		public ResumePasswordChallenge()
		{
			Enabled = true;
		}

		#endregion
	}

	[Serializable()]
	public class LogoffBeforePowerOff
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}

		#region ConstructorDestructor

		public LogoffBeforePowerOff()
		{
			Enabled = true;
		}

		#endregion
	}

	[Serializable()]
	public class HardwareSettings
	{
		public WakeByDevice WakeByDevice = new WakeByDevice();
		public NoPcoffIfWolEnabled NoPcoffIfWolEnabled = new NoPcoffIfWolEnabled();
		public NoPowersaveIfWirelessNetwork NoPowersaveIfWirelessNetwork = new NoPowersaveIfWirelessNetwork();
	}

	[Serializable()]
	public class WakeByDevice
	{
		[XmlAttribute()]
		public bool KeyboardWakeupEnabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public bool MouseWakeupEnabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public bool NICWakeupEnabled
		{
			get;
			set;
		}

		#region ConstructorDestructor

		public WakeByDevice()
		{
			// All three wake sources start enabled.
			KeyboardWakeupEnabled = true;
			MouseWakeupEnabled = true;
			NICWakeupEnabled = true;
		}

		#endregion
	}

	[Serializable()]
	public class NoPcoffIfWolEnabled
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}

		#region ConstructorDestructor
		

		public NoPcoffIfWolEnabled()
		{
			Enabled = true;
		}
	
		#endregion
	}

	[Serializable()]
	public class NoPowersaveIfWirelessNetwork
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}

		#region ConstructorDestructor
		
		public NoPowersaveIfWirelessNetwork()
		{
			Enabled = true;
		}
	
		#endregion
	}

	[Serializable()]
	public class UserExperience
	{
		public UserNotification UserNotification = new UserNotification();
		public StealthMode StealthMode = new StealthMode();
		public UserInput UserInput = new UserInput();
	}

	[Serializable()]
	public class UserNotification
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int Timespan
		{
			get;
			set;
		}
		/// <summary>
		/// Written as the element's text content, next to the Enabled and Timespan attributes;
		/// XmlSerializer allows only one XmlText member per class.
		/// </summary>
		[XmlText()]
		public String NotificationMessage
		{
			get;
			set;
		}

		#region ConstructorDestructor

		public UserNotification()
		{
			Enabled = true;
			Timespan = 30;
			// A non-empty default text, written out for any policy that never sets its own
			// message.
			NotificationMessage = "xyz";
		}

		#endregion
	}

	[Serializable()]
	public class StealthMode
	{
		/// <summary>
		/// Grouping element; both hide options start enabled.
		/// </summary>
		public HideSystemTrayIcon HideSystemTrayIcon = new HideSystemTrayIcon();
		public HideEcoFactsMessage HideEcoFactsMessage = new HideEcoFactsMessage();
	}

	[Serializable()]
	public class HideSystemTrayIcon
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}

		#region ConstructorDestructor
		
		public HideSystemTrayIcon()
		{
			Enabled = true;
		}
	
		#endregion
	}

	[Serializable()]
	public class HideEcoFactsMessage
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}

		#region ConstructorDestructor
		
		public HideEcoFactsMessage()
		{
			Enabled = true;
		}
	
		#endregion
	}

	[Serializable()]
	public class UserInput
	{
		public StayAwake StayAwake = new StayAwake();
		public LocalWakeup LocalWakeup = new LocalWakeup();
	}

	[Serializable()]
	public class StayAwake
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int AwakeHours
		{
			get;
			set;
		}

		#region ConstructorDestructor

		public StayAwake()
		{
			// Enabled by default while AwakeHours starts at 0; LocalWakeup follows the same
			// pattern with DeferPowerMgmtHours.
			Enabled = true;
			AwakeHours = 0;
		}

		#endregion
	}

	[Serializable()]
	public class LocalWakeup
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int DeferPowerMgmtHours
		{
			get;
			set;
		}

		#region ConstructorDestructor

		public LocalWakeup()
		{
			Enabled = true;
			DeferPowerMgmtHours = 0;
		}

		#endregion
	}

	[Serializable()]
	public class Administrator
	{
		public SaveOpenDocuments SaveOpenDocuments = new SaveOpenDocuments();
		public PasswordProtection PasswordProtection = new PasswordProtection();
	}

	[Serializable()]
	public class SaveOpenDocuments
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public String Location
		{
			get;
			set;
		}
		[XmlAttribute()]
		public bool NotifyOnceCopySaved
		{
			get;
			set;
		}

		#region ConstructorDestructor
		
		public SaveOpenDocuments()
		{
			// Location starts empty while saving is enabled, so a default policy carries an empty
			// Location attribute.
			Enabled = true;
			Location = "";
			NotifyOnceCopySaved = true;
		}
	
		#endregion
	}

	[Serializable()]
	public class PasswordProtection
	{
		[XmlAttribute()]
		public bool Enabled
		{
			get;
			set;
		}
		[XmlAttribute()]
		public String Value
		{
			get;
			set;
		}

		#region ConstructorDestructor
		
		public PasswordProtection()
		{
			Enabled = true;
			Value = "";
		}
	
		#endregion
	}

	[Serializable()]
	public class EnergyCostEvent
	{
		/// <summary>
		/// The bits of Weekdays, one a day from Sunday (bit 0) as DayOfWeek counts them.
		/// </summary>
		[Flags]
		public enum Week
		{
			Sunday = 0x01,
			Monday = 0x02,
			Tuesday = 0x04,
			Wednesday = 0x08,
			Thursday = 0x10,
			Friday = 0x20,
			Saturday = 0x40
		}

		[XmlAttribute()]
		public int ProviderId
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int PowerCostId
		{
			get;
			set;
		}
		[XmlAttribute()]
		public int StartTime
		{
			get;
			set;
		}
		/// <summary>
		/// Bit mask of Week values: Monday plus Friday is 0x02 | 0x20 = 0x22 (34), all seven days
		/// are 0x7F (127), and 0 selects no day. For a DayOfWeek d the bit is 1 &lt;&lt; (int)d, so
		/// Wednesday (3) gives 0x08.
		/// </summary>
		[XmlAttribute()]
		public int Weekdays
		{
			get;
			set;
		}
		/// <summary>
		/// A float attribute; starts at 0 like every other member here.
		/// </summary>
		[XmlAttribute()]
		public float Cost
		{
			get;
			set;
		}

		#region ConstructorDestructor
		
		public EnergyCostEvent()
		{
			ProviderId = 0;
			PowerCostId = 0;
			StartTime = 0;
			Weekdays = 0;
			Cost = 0;
		}
	
		#endregion
	}

	/// <summary>
	/// Unlike the classes above, none of its properties carry XmlAttribute, so XmlSerializer writes
	/// each one as a child element.
	/// </summary>
	[Serializable()]
	public class ConsumptionProfile : Obvilix.Console.Common.XmlSerializerComparable
	{
		public int Id
		{
			get;
			set;
		}
		public int ECPId
		{
			get;
			set;
		}
		public String Name
		{
			get;
			set;
		}
		public float MonitorOnPowerW
		{
			get;
			set;
		}
		public float MonitorStandbyPowerW
		{
			get;
			set;
		}
		public float ComputerOnPowerW
		{
			get;
			set;
		}
		public float ComputerStandbyPowerW
		{
			get;
			set;
		}

		#region ConstructorDestructor
		
		/// <summary>
		/// ECPId is not set and stays 0; each (float) cast turns a double literal into the float
		/// the property holds, so 60.0 becomes 60f exactly.
		/// </summary>
		public ConsumptionProfile()
		{
			Id = 0;
			Name = "";
			MonitorOnPowerW = (float)60.0;
			MonitorStandbyPowerW = (float)15.0;
			ComputerOnPowerW = (float)150.0;
			ComputerStandbyPowerW = (float)10.0;
		}
	
		#endregion
	}
}
