/*
 * Gathers a snapshot of the server host and its loadins and posts it as JSON to an analytics
 * endpoint. The snapshot holds IPv4 addresses, OS version fields, SQL Server version, recent
 * console logins, per-loadin agent OS/version counts and task execution counts. SendCoreAnalytics
 * drives the path: CollectCoreAnalytics builds a CoreServerInfo, GetPropertyValues turns it into
 * JSON by reflection, and PostCoreServerAnalystics resolves the endpoint through a redirect before
 * posting. Most stages catch and trace their own exceptions, so a failing source usually leaves an
 * empty string or list instead of aborting the report. State comes from the constructor's tracer
 * and host, the ServerConfig singleton and the console-data file lock.
 */
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Server.Common;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Obvilix.Server.Core
{
	public class CoreServerAnalytics
	{
		/// <summary>
		/// Buffer passed to GetVersionEx; field order and the 128-character inline string follow
		/// the native structure, and dwOSVersionInfoSize must be filled in before the call.
		/// </summary>
		private struct OSVERSIONINFOEX
		{
			public int dwOSVersionInfoSize;
			public int dwMajorVersion;

			public int dwMinorVersion;

			public int dwBuildNumber;

			public int dwPlatformId;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string szCSDVersion;

			public ushort wServicePackMajor;

			public ushort wServicePackMinor;

			public ushort wSuiteMask;

			public byte wProductType;

			public byte wReserved;
		}

		/// <summary>
		/// Element shape of the console-login XML file read by LoadCoreConsoleData; the XML element
		/// names differ from the property names, and the property names are what appear in the
		/// JSON.
		/// </summary>
		[XmlRoot("CoreConsoleData")]
		public class CoreConsoleData
		{
			[XmlElement(ElementName = "ConsoleIPAddress")]
			public string ipAddress
			{
				get;
				set;
			}

			[XmlElement(ElementName = "LoginDate")]
			public DateTime loginDate
			{
				get;
				set;
			}
		}

		/// <summary>
		/// One entry per distinct action id within a loadin: executionCount counts task statuses
		/// and wksCount sums their workstation counts.
		/// </summary>
		public class TaskInfo
		{
			public string taskName
			{
				get;
				set;
			}

			public string productCode
			{
				get;
				set;
			}

			public int executionCount
			{
				get;
				set;
			}

			public int wksCount
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Per-loadin record; agentStats is created in the constructor so GetLoadinsAndTaskInfo can
		/// Add to it without a null check.
		/// </summary>
		public class CALoadinInfo
		{
			public string productCode
			{
				get;
				set;
			}

			public string version
			{
				get;
				set;
			}

			public string licenseKey
			{
				get;
				set;
			}

			public List<AgentStats> agentStats
			{
				get;
				set;
			}

			public CALoadinInfo()
			{
				this.agentStats = new List<AgentStats>();
			}
		}

		/// <summary>
		/// Number of recent agents that share one OS string and one loadin version.
		/// </summary>
		public class AgentStats
		{
			public string os
			{
				get;
				set;
			}

			public string version
			{
				get;
				set;
			}

			public int count
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Carries the three results of GetLoadinsAndTaskInfo so CollectCoreAnalytics can copy them
		/// onto CoreServerInfo together.
		/// </summary>
		public class LoadinTaskStats
		{
			public List<CALoadinInfo> loadinsStats
			{
				get;
				set;
			}

			public List<TaskInfo> taskStats
			{
				get;
				set;
			}

			public Dictionary<string, int> loadinToWksCount
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Root object handed to GetPropertyValues; its public properties become JSON fields in the
		/// order reflection returns them, and loadinToWksCount, being a dictionary, is written as
		/// bare entries in the root object rather than under its own name.
		/// </summary>
		public class CoreServerInfo
		{
			public string ipAddress
			{
				get;
				set;
			}

			public string version
			{
				get;
				set;
			}

			public string os
			{
				get;
				set;
			}

			public string sqlVersion
			{
				get;
				set;
			}

			public Dictionary<string, int> loadinToWksCount
			{
				get;
				set;
			}

			public List<CoreConsoleData> consoleStats
			{
				get;
				set;
			}

			public List<CALoadinInfo> loadinsStats
			{
				get;
				set;
			}

			public List<TaskInfo> taskStats
			{
				get;
				set;
			}

			/// <summary>
			/// loadinToWksCount stays null here; CollectCoreAnalytics assigns it from
			/// GetLoadinsAndTaskInfo.
			/// </summary>
			public CoreServerInfo()
			{
				this.consoleStats = new List<CoreConsoleData>();
				this.loadinsStats = new List<CALoadinInfo>();
				this.taskStats = new List<TaskInfo>();
			}
		}

		private Tracing m_tracer;

		private CoreServiceHost Host
		{
			get;
			set;
		}

		[DllImport("kernel32")]
		private static extern bool GetVersionEx(ref OSVERSIONINFOEX osvi);

		public CoreServerAnalytics(Tracing tracer, CoreServiceHost coreHost)
		{
			this.m_tracer = tracer;
			this.Host = coreHost;
		}

		/// <summary>
		/// Returns true only when collection, serialisation and posting all succeed; any exception
		/// from CollectCoreAnalytics, such as a DNS failure in GetIpAddress, is traced and yields
		/// false.
		/// </summary>
		public bool SendCoreAnalytics()
		{
			bool result = false;
			try
			{
				string text = string.Empty;
				CoreServerInfo coreServerInfo = this.CollectCoreAnalytics();
				if (coreServerInfo != null)
				{
					text = CoreServerAnalytics.GetPropertyValues(coreServerInfo);
					if (!string.IsNullOrEmpty(text))
					{
						result = this.PostCoreServerAnalystics(text);
					}
				}
			}
			catch (Exception ex)
			{
				this.m_tracer.Trace("***### Got an exception in CoreServerAnalytics::SendCoreAnalytics:", ex);
			}
			return result;
		}

		/// <summary>
		/// Makes two requests: a GET on the configured URL to learn the redirect target, then a
		/// POST of the JSON body to that target with the server id as query string.
		/// </summary>
		private bool PostCoreServerAnalystics(string csJson)
		{
			bool result = false;
			try
			{
				// A null, empty or whitespace-only configured URL falls back to the built-in
				// address.
				string url = (string.IsNullOrEmpty(ServerConfig.Instance.CoreAnalyticsURL) || string.IsNullOrWhiteSpace(ServerConfig.Instance.CoreAnalyticsURL)) ? "http://updates.example/req/Redirector.aspx?id=772" : ServerConfig.Instance.CoreAnalyticsURL;
				string redirectedUrl = this.GetRedirectedUrl(url);
				if (string.IsNullOrEmpty(redirectedUrl) || string.IsNullOrWhiteSpace(redirectedUrl))
				{
					this.m_tracer.Trace("***### In CoreServerAnalytics::PostCoreServerAnalystics, Failed to get RedirectedURL as RedirectedURL is empty.");
					return false;
				}
                // GetRedirectedUrl has already dropped any query string from the Location header,
                // so serverId is the only query parameter sent.
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(redirectedUrl + $"?serverId={ServerConfig.Instance.ServerId.ToString()}");
				httpWebRequest.ContentType = "application/json";
				httpWebRequest.Method = "POST";
				httpWebRequest.Headers.Add("x-farccauth:<ANALYTICS_AUTH_TOKEN>");
				// Disposing the writer closes the request stream, which must happen before
				// GetResponse sends the request.
				using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
				{
					streamWriter.Write(csJson);
				}
				// GetResponse throws a WebException for error status codes, which the catch
				// traces; the else branch is reached only for other non-error codes, and in both
				// cases the result stays false.
				var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				if (httpWebResponse.StatusCode == HttpStatusCode.OK)
				{
					using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
					{
						string text = streamReader.ReadToEnd();
						// Success is judged by the body text: a reply such as {"status":200}
						// counts because it contains "200" anywhere.
						if (!string.IsNullOrEmpty(text) && text.Contains("200"))
						{
							result = true;
						}
						this.m_tracer.Trace($"***### In PostCoreServerAnalystics::SendCoreAnalytics, After sending coreanalytics, Result: {text}");
					}
				}
				else
				{
					this.m_tracer.Trace($"***### In PostCoreServerAnalystics::SendCoreAnalytics, Got invalid https response status code, StatusCode: {httpWebResponse.StatusCode.ToString()}");
				}
			}
			catch (Exception ex)
			{
				this.m_tracer.Trace("***### Got an exception in PostCoreServerAnalystics::SendCoreAnalytics:", ex);
			}
			return result;
		}

		private string GetRedirectedUrl(string url)
		{
			string result = string.Empty;
			try
			{
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
				httpWebRequest.ContentType = "text/html; charset=utf-8";
				httpWebRequest.Method = "GET";
				httpWebRequest.AllowAutoRedirect = false;
				var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				if (httpWebResponse.StatusCode == HttpStatusCode.Found && httpWebResponse.Headers.HasKeys())
				{
					// Header names are matched case-insensitively, so "Location" and "location"
					// both work.
					string locationKey = httpWebResponse.Headers.AllKeys.Where((string key) => key.Equals("location", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault<string>();
					if (!string.IsNullOrEmpty(locationKey))
					{
						string text = httpWebResponse.Headers.Get(locationKey);
						if (!string.IsNullOrEmpty(text))
						{
							string[] array = text.Split(new char[]{'?'});
							// Split always returns at least one element, so a Location without '?'
							// is returned whole.
							if (array.Any<string>() && array.Count<string>() > 0)
							{
								result = array[0];
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.m_tracer.Trace("***### Got an exception in PostCoreServerAnalystics::GetRedirectedUrl:", ex);
			}
			return result;
		}

		/// <summary>
		/// The scalar fields come from separate helpers; GetIpAddress has no try block, so a DNS
		/// exception propagates to SendCoreAnalytics.
		/// </summary>
		private CoreServerInfo CollectCoreAnalytics()
		{
			CoreServerInfo coreServerInfo = new CoreServerInfo
			{
				ipAddress = this.GetIpAddress(),
				version = ServerConfig.Instance.Version,
				os = this.GetOsVersion(),
				sqlVersion = this.GetSqlVersion(),
				consoleStats = this.LoadCoreConsoleData()
			};
			LoadinTaskStats loadinsAndTaskInfo = this.GetLoadinsAndTaskInfo();
			coreServerInfo.loadinsStats = loadinsAndTaskInfo.loadinsStats;
			coreServerInfo.taskStats = loadinsAndTaskInfo.taskStats;
			coreServerInfo.loadinToWksCount = loadinsAndTaskInfo.loadinToWksCount;
			return coreServerInfo;
		}

		private string GetIpAddress()
		{
			List<string> list = new List<string>();
			foreach (IPAddress current in Dns.GetHostAddresses(Dns.GetHostName()).Where((IPAddress ip) => ip.AddressFamily == AddressFamily.InterNetwork))
			{
				list.Add(current.ToString());
			}
			return string.Join(",", list);
		}

		/// <summary>
		/// Builds a dash-separated string led by the "v1" format marker and ending in bitness, e.g.
		/// major 10, minor 0, build 17763, platform 2, service pack 0.0, suite 272, product type 3
		/// on 64-bit gives "v1-T-10-0-17763-2-0-0-272-3-64". If GetVersionEx fails the result is an
		/// empty string.
		/// </summary>
		private string GetOsVersion()
		{
			string str = "1";
			string result = string.Empty;
			OSVERSIONINFOEX oSVERSIONINFOEX = default(OSVERSIONINFOEX);
			// GetVersionEx reads this size to know which structure version it was given, so it has
			// to be set first.
			oSVERSIONINFOEX.dwOSVersionInfoSize = Marshal.SizeOf<OSVERSIONINFOEX>(oSVERSIONINFOEX);
			if (CoreServerAnalytics.GetVersionEx(ref oSVERSIONINFOEX))
			{
				result = string.Format("v{0}-T-{1}-{2}-{3}-{4}-{5}-{6}-{7}-{8}-{9}", new object[]
				{
					str,
					oSVERSIONINFOEX.dwMajorVersion,
					oSVERSIONINFOEX.dwMinorVersion,
					oSVERSIONINFOEX.dwBuildNumber,
					oSVERSIONINFOEX.dwPlatformId,
					oSVERSIONINFOEX.wServicePackMajor,
					oSVERSIONINFOEX.wServicePackMinor,
					oSVERSIONINFOEX.wSuiteMask,
					oSVERSIONINFOEX.wProductType,
					ConsoleConstants.Is64BitOS ? "64" : "32"
				});
			}
			return result;
		}

		/// <summary>
		/// Connects through SMO with the datastore's connection string; reading Information.Version
		/// queries the server, and any failure is logged as an error and returns an empty string.
		/// </summary>
		private string GetSqlVersion()
		{
			string result = string.Empty;
			try
			{
				ServerConnection serverConnection = new ServerConnection
				{
					ConnectionString = ServerConfig.Instance.DataStore.ConnectionString
				};
				Microsoft.SqlServer.Management.Smo.Server server = new Microsoft.SqlServer.Management.Smo.Server(serverConnection);
				result = server.Information.Version.ToString();
			}
			catch (Exception ex)
			{
				this.m_tracer.Error("Failed to get sql version.", ex);
			}
			return result;
		}

		/// <summary>
		/// Reads the console-login list, keeps logins from the last 365 days and renames the IPv6
		/// loopback "::1" to "localhost". A missing file returns an empty list, and a
		/// deserialisation failure is traced and also returns an empty list.
		/// </summary>
		private List<CoreConsoleData> LoadCoreConsoleData()
		{
			List<CoreConsoleData> list = new List<CoreConsoleData>();
			string coreConsoleDataFilePath = ServerConstants.CoreConsoleDataFilePath;
			if (!File.Exists(coreConsoleDataFilePath))
			{
				return list;
			}
			try
			{
				List<CoreConsoleData> list2 = new List<CoreConsoleData>();
				// Only the file read runs under ServerConfig.m_CoreConsolesLock; filtering happens
				// after the lock is released.
				lock (ServerConfig.m_CoreConsolesLock)
				{
					using (StreamReader streamReader = new StreamReader(coreConsoleDataFilePath))
					{
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<CoreConsoleData>));
						list2 = (List<CoreConsoleData>)xmlSerializer.Deserialize(streamReader);
					}
				}
				if (list2 != null && list2.Count > 0)
				{
					// A login 400 days old is dropped while one exactly 365.0 days old is kept; a
					// future date gives a negative span and is kept.
					list = list2.Where((CoreConsoleData con) => (DateTime.Now - con.loginDate).TotalDays <= 365.0).ToList<CoreConsoleData>();
				}
				foreach (CoreConsoleData current in list)
				{
					if (current.ipAddress.Equals("::1"))
					{
						current.ipAddress = "localhost";
					}
				}
			}
			catch (Exception ex)
			{
				this.m_tracer.Trace("***### Got an exception in CoreServerAnalytics::LoadCoreConsoleData", ex);
			}
			return list;
		}

		/// <summary>
		/// For each loadin, builds a CALoadinInfo with license key and agent OS/version counts,
		/// records its recent-agent count keyed by product code, and groups its task statuses by
		/// action id. An exception stops the loop, and the caller still receives whatever was
		/// gathered before it.
		/// </summary>
		private LoadinTaskStats GetLoadinsAndTaskInfo()
		{
			List<CALoadinInfo> list = new List<CALoadinInfo>();
			List<TaskInfo> list2 = new List<TaskInfo>();
			Dictionary<string, int> dictionary = new Dictionary<string, int>();
			try
			{
				List<Loadin> loadins = this.Host.Loadins.Loadins;
				if (loadins.Any<Loadin>())
				{
					IEnumerable<TaskStatus> taskStatus = this.Host.TaskProcessor.GetTaskStatus();
					DataStoreAccessHelper dataStoreAccessHelper = this.Host.CreateDataStoreAccessHelper();
					List<WorkstationId> allWorkstations = dataStoreAccessHelper.GetAllWorkstations();
					// Core status data supplies, per workstation, the discovery flag, last core
					// event time, OS info and core version; it is indexed with each loadin's
					// workstation keys below.
					StatusDataResult statusData = dataStoreAccessHelper.GetStatusData(ObvilixCoreConstants.CoreLoadinProductId, allWorkstations);
					StatusItemId statusItemId = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "OsInfo");
					StatusItemId statusItemId2 = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "CoreEventDateTime");
					new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "IsDiscovered");
					foreach (Loadin current in loadins)
					{
						CALoadinInfo cALoadinInfo = new CALoadinInfo();
						cALoadinInfo.productCode = current.ProductInfo.ObvilixLabsId;
						cALoadinInfo.version = current.ProductInfo.Version.ToString();
						cALoadinInfo.licenseKey = this.GetLoadinLicenseKey(current);
						ProductId productId = current.ProductInfo.ProductId;
						StatusItemId statusItemId3 = new StatusItemId(productId, "Version");
						// Per-loadin status data decides which workstations are visited and
						// supplies the loadin's Version item.
						StatusDataResult loadinStatusData = dataStoreAccessHelper.GetStatusData(productId, allWorkstations);
						// Maps OS string to a map of loadin version to agent count, e.g. {"OS-A":
						// {"1.0": 2, "1.1": 1}}.
						Dictionary<string, Dictionary<string, int>> dictionary2 = new Dictionary<string, Dictionary<string, int>>();
						// Maps action id to its TaskInfo and is rebuilt for each loadin.
						Dictionary<string, TaskInfo> dictionary3 = new Dictionary<string, TaskInfo>();
						// Counts workstations that are not flagged discovered and had a core event
						// within 365 days, whether or not their OS and version are known.
						int num = 0;
						foreach (WorkstationId current2 in loadinStatusData.Data.Keys)
						{
							bool flag = false;
							object statusItemValue = statusData.Data[current2].GetStatusItemValue(StatusItemIdConstants.IsDiscovered);
							if (statusItemValue != null)
							{
								flag = (bool)statusItemValue;
							}
							// Only workstations not flagged as discovered are counted; a missing
							// flag counts as not discovered.
							if (!flag)
							{
								bool flag2 = false;
								object statusItemValue2 = statusData.Data[current2].GetStatusItemValue(statusItemId2);
								if (statusItemValue2 != null)
								{
									DateTime minValue = DateTime.MinValue;
									// A core event time that fails to parse, or is older than 365
									// days, leaves the workstation out of both the count and the
									// histogram.
									if (DateTime.TryParse(statusItemValue2.ToString(), out minValue) && (DateTime.Now - minValue).TotalDays <= 365.0)
									{
										flag2 = true;
										num++;
									}
								}
								if (flag2)
								{
									object statusItemValue3 = statusData.Data[current2].GetStatusItemValue(statusItemId);
									// A counted workstation enters the histogram only when OS
									// info, core version and loadin version are all present.
									if (statusItemValue3 != null && statusData.Data[current2].GetStatusItemValue(StatusItemIdConstants.CoreVersion) != null)
									{
										object statusItemValue4 = loadinStatusData.Data[current2].GetStatusItemValue(statusItemId3);
										if (statusItemValue4 != null)
										{
											string key = statusItemValue3 as string;
											string key2 = statusItemValue4 as string;
											if (!dictionary2.ContainsKey(key))
											{
												dictionary2[key] = new Dictionary<string, int>();
												dictionary2[key][key2] = 1;
											}
											else if (!dictionary2[key].ContainsKey(key2))
											{
												dictionary2[key][key2] = 1;
											}
											else
											{
												dictionary2[key][key2] = dictionary2[key][key2] + 1;
											}
										}
									}
								}
							}
						}
						// Keyed by product code, so two loadins with the same code leave only the
						// later count.
						dictionary[current.ProductInfo.ObvilixLabsId] = num;
						// Deferred query: it is re-evaluated over taskStatus by both Any and the
						// foreach.
						IEnumerable<TaskStatus> loadinTasks = 
							from ts in taskStatus
							where ts.TaskActionParams.ActionInfo.ProductId.Equals(productId)
							select ts;
						if (loadinTasks.Any<TaskStatus>())
						{
							foreach (TaskStatus current3 in loadinTasks)
							{
								string text = current3.TaskActionParams.ActionId.ToString(false);
								if (dictionary3.ContainsKey(text))
								{
									// Repeated statuses for one action accumulate, e.g. runs on 3
									// and 5 workstations give executionCount 2 and wksCount 8.
									dictionary3[text].wksCount = dictionary3[text].wksCount + current3.Workstations.Count;
									dictionary3[text].executionCount = dictionary3[text].executionCount + 1;
								}
								else
								{
									dictionary3[text] = new TaskInfo
									{
										taskName = text,
										productCode = current.ProductInfo.ObvilixLabsId,
										wksCount = current3.Workstations.Count,
										executionCount = 1
									};
								}
							}
						}
						// Flattens the histogram into one AgentStats row per OS and version pair.
						if (dictionary2.Count > 0)
						{
							foreach (KeyValuePair<string, Dictionary<string, int>> current4 in dictionary2)
							{
								using (Dictionary<string, int>.Enumerator enumerator3 = current4.Value.GetEnumerator())
								{
									while (enumerator3.MoveNext())
									{
										KeyValuePair<string, int> current5 = enumerator3.Current;
										AgentStats agentStats = new AgentStats();
										agentStats.os = current4.Key;
										agentStats.version = current5.Key;
										agentStats.count = current5.Value;
										cALoadinInfo.agentStats.Add(agentStats);
									}
								}
							}
						}
						// Each loadin is added even with no agents; its task entries are appended
						// only if it has any.
						list.Add(cALoadinInfo);
						if (dictionary3.Count > 0)
						{
							list2.AddRange(dictionary3.Values);
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.m_tracer.Trace("Got an exception in CoreServerAnalytics.GetLoadinInfo():", ex);
			}
			return new LoadinTaskStats
			{
				loadinsStats = list,
				taskStats = list2,
				loadinToWksCount = dictionary
			};
		}

		/// <summary>
		/// Chooses the configuration property holding the key by product id, reads it by reflection
		/// and decrypts it into the returned string. Other products, missing properties or null
		/// values give an empty string. For the PSE and AVE/AVE4 products the key sits one level
		/// down, under a property named "Key".
		/// </summary>
		private string GetLoadinLicenseKey(Loadin loadin)
		{
			string text = string.Empty;
			object obj = null;
			ServerLoadinConfiguration serverConfiguration = loadin.ServerConfiguration;
			try
			{
				if (loadin.ProductInfo.ProductId.Equals(ConsoleConstants.AEE_ProductId))
				{
					obj = this.GetPropertyValue(serverConfiguration, "AEEnterpriseLicenseKey");
				}
				else
				{
					if (loadin.ProductInfo.ProductId.Equals(ConsoleConstants.WSE_ProductId))
					{
						obj = this.GetPropertyValue(serverConfiguration, "WksLicenseKey");
					}
					else
					{
						if (loadin.ProductInfo.ProductId.Equals(ConsoleConstants.DFE_ProductId))
						{
							obj = this.GetPropertyValue(serverConfiguration, "DFEnterpriseLicenseKey");
						}
						else
						{
							if (loadin.ProductInfo.ProductId.Equals(ConsoleConstants.SPE_ProductId))
							{
								obj = this.GetPropertyValue(serverConfiguration, "LicenseKey");
							}
							else
							{
								if (loadin.ProductInfo.ProductId.Equals(ConsoleConstants.PSE_ProductId))
								{
									object propertyValue = this.GetPropertyValue(serverConfiguration, "LicenseInfoDetails");
									if (propertyValue != null)
									{
										obj = this.GetPropertyValue(propertyValue, "Key");
									}
								}
								else
								{
									if (loadin.ProductInfo.ProductId.Equals(ConsoleConstants.AVE4_ProductId) || loadin.ProductInfo.ProductId.Equals(ConsoleConstants.AVE_ProductId))
									{
										object propertyValue2 = this.GetPropertyValue(serverConfiguration, "LicenseInfo");
										if (propertyValue2 != null)
										{
											obj = this.GetPropertyValue(propertyValue2, "Key");
										}
									}
								}
							}
						}
					}
				}
				// Decryption is attempted only for a non-empty value; otherwise the empty string
				// is returned.
				if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
				{
					MsiHelper.DecryptString(obj.ToString(), ref text);
				}
			}
			catch (Exception ex)
			{
				this.m_tracer.Trace("***### Got an exception in CoreServerAnalytics::GetLoadinLicenseKey.", ex);
			}
			return text;
		}

		/// <summary>
		/// Matches public instance properties by name, ignoring case, and returns the first match's
		/// value; it returns null both when no property matches and when the property's value is
		/// null.
		/// </summary>
		private object GetPropertyValue(object o, string propertyName)
		{
			object result = null;
			PropertyInfo[] properties = o.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
			for (int i = 0; i < properties.Length; i++)
			{
				PropertyInfo propertyInfo = properties[i];
				if (propertyInfo.Name.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase))
				{
					result = propertyInfo.GetValue(o);
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Null becomes an empty string, so null gives "\"\"" and abc gives "\"abc\"".
		/// </summary>
		private static string AddDoubleQuotes(string str)
		{
			if (str == null)
			{
				str = string.Empty;
			}
			return string.Format("\"{0}\"", str);
		}

		/// <summary>
		/// Reflective JSON writer: a dictionary becomes bare "key": value pairs without braces, a
		/// value type or string becomes its ToString text unquoted, and any other object becomes a
		/// braced list of its public properties. Null property values are written as "". Nested
		/// lists recurse into arrays, and nested dictionaries are spliced into the enclosing object
		/// without their property name.
		/// </summary>
		private static string GetPropertyValues(object o)
		{
			Type type = o.GetType();
			IDictionary dictionary = o as IDictionary;
			if (dictionary != null)
			{
				return CoreServerAnalytics.GetDictionaryJSON(dictionary);
			}
			// This branch formats list elements and dictionary values, e.g. the int 12 becomes 12.
			if (type.IsValueType || type == typeof(string))
			{
				return o.ToString();
			}
			PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
			string str = "{";
			for (int i = 0; i < properties.Length; i++)
			{
				PropertyInfo propertyInfo = properties[i];
				object value = propertyInfo.GetValue(o);
				if (value == null)
				{
					str = str + CoreServerAnalytics.AddDoubleQuotes(propertyInfo.Name) + ":" + CoreServerAnalytics.AddDoubleQuotes(value as string) + ",";
				}
				else
				{
					if (value.GetType().IsValueType)
					{
						// A DateTime is quoted and written with ToString, so its text follows the
						// current culture.
						if (value.GetType() == typeof(DateTime))
						{
							str = str + CoreServerAnalytics.AddDoubleQuotes(propertyInfo.Name) + ":" + CoreServerAnalytics.AddDoubleQuotes(value.ToString()) + ",";
						}
						else
						{
							// Other value types are written unquoted, e.g. count 3 gives
							// "count":3.
							str = str + CoreServerAnalytics.AddDoubleQuotes(propertyInfo.Name) + ":" + value.ToString() + ",";
						}
					}
					else
					{
						if (value.GetType() == typeof(string))
						{
							str = str + CoreServerAnalytics.AddDoubleQuotes(propertyInfo.Name) + ":" + CoreServerAnalytics.AddDoubleQuotes(value as string) + ",";
						}
						else
						{
							IList list = value as IList;
							if (list != null)
							{
								string text = string.Empty;
								string text2 = string.Empty;
								foreach (object current in list)
								{
									string propertyValues = CoreServerAnalytics.GetPropertyValues(current);
									text2 = text2 + propertyValues + ",";
								}
								if (!string.IsNullOrEmpty(text2))
								{
									// Drops the trailing comma; a list with no elements is written
									// as [].
									text2 = text2.Remove(text2.Length - 1);
									text = "[" + text2 + "]";
								}
								else
								{
									text = "[]";
								}
								str = str + CoreServerAnalytics.AddDoubleQuotes(propertyInfo.Name) + ":" + text + ",";
							}
							else
							{
								IDictionary dictionary2 = value as IDictionary;
								if (dictionary2 != null)
								{
									string dictionaryJson = CoreServerAnalytics.GetDictionaryJSON(dictionary2);
									// An empty dictionary adds nothing to the output.
									if (!string.IsNullOrEmpty(dictionaryJson))
									{
										str = str + dictionaryJson + ",";
									}
								}
								else
								{
									// Objects that are neither string, list nor dictionary are
									// written as an empty string, since the as-string cast gives
									// null.
									str = str + CoreServerAnalytics.AddDoubleQuotes(propertyInfo.Name) + ":" + CoreServerAnalytics.AddDoubleQuotes(value as string) + ",";
								}
							}
						}
					}
				}
			}
			// Removes the final comma before closing the object.
			return str.Remove(str.Length - 1) + "}";
		}

		/// <summary>
		/// Writes each entry as "key": value using the key's ToString and GetPropertyValues for the
		/// value, joined by commas without braces, e.g. {A=3, B=0} gives "\"A\": 3,\"B\": 0". An
		/// empty or null dictionary gives an empty string.
		/// </summary>
		private static string GetDictionaryJSON(IDictionary dic)
		{
			if (dic == null)
			{
				return string.Empty;
			}
			string result = string.Empty;
			string text = string.Empty;
			foreach (DictionaryEntry dictionaryEntry in dic)
			{
				object key = dictionaryEntry.Key;
				string propertyValues = CoreServerAnalytics.GetPropertyValues(dictionaryEntry.Value);
				string str = string.Format("\"{0}\": {1}", key.ToString(), propertyValues);
				text = text + str + ",";
			}
			if (!string.IsNullOrEmpty(text))
			{
				result = text.Remove(text.Length - 1);
			}
			return result;
		}
	}
}
