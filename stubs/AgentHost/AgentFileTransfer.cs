// Stand-in for the workstation agent (see AgentHost.cs): file uploads from the core server.
// BeginFileUpload hands out a relative upload address; the server then POSTs the file's chunks,
// in order, to http://<agent address>:<agent port>/<that address>, and EndFileUpload puts the
// received file in the agent's files folder and returns its path there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Threading;
using Obvilix.CoreWorkstation;

namespace Obvilix.Stubs.AgentHost
{
	public partial interface IAgentServices : IFileTransferService
	{
	}

	public partial class AgentServices
	{
		const string UploadPath = "FileUpload";

		readonly Dictionary<string, string> m_Uploads = new Dictionary<string, string>();
		HttpListener m_UploadListener;

		/// <summary>
		/// Where the agent keeps the files it has been sent.
		/// </summary>
		public readonly string FilesFolder = Path.Combine(Path.GetTempPath(), "AgentHost", Guid.NewGuid().ToString("N"));

		#region IFileTransferService
		public string BeginFileUpload(string filename)
		{
			StartUploadListener(OperationContext.Current);
			string uri = UploadPath + "/" + Guid.NewGuid().ToString("N");
			string tempFile = Path.GetTempFileName();
			lock (m_Lock)
			{
				m_Uploads[uri] = tempFile;
			}
			return uri + "/" + Path.GetFileName(filename);
		}

		// The stand-in does not check the checksum.
		public string EndFileUpload(string uri, string checksum)
		{
			string tempFile;
			lock (m_Lock)
			{
				if (!m_Uploads.TryGetValue(UploadKey(uri), out tempFile))
				{
					return string.Empty;
				}
				m_Uploads.Remove(UploadKey(uri));
			}
			Directory.CreateDirectory(FilesFolder);
			string path = Path.Combine(FilesFolder, uri.Substring(uri.LastIndexOf('/') + 1));
			File.Delete(path);
			File.Move(tempFile, path);
			return path;
		}

		public bool DeleteFile(string uri, string filename)
		{
			string path = Path.GetFullPath(filename);
			if (!path.StartsWith(FilesFolder) || !File.Exists(path))
			{
				return false;
			}
			File.Delete(path);
			return true;
		}

		public bool SetFileAttribute(string uri, string filename, int attribute)
		{
			throw new NotSupportedException();
		}
		#endregion

		static string UploadKey(string uri)
		{
			return uri.Substring(0, uri.LastIndexOf('/'));
		}

		/// <summary>
		/// Listens for chunks on the port the agent's services were called on, until the host closes.
		/// </summary>
		void StartUploadListener(OperationContext context)
		{
			lock (m_Lock)
			{
				if (m_UploadListener != null)
				{
					return;
				}
				Uri local = context.Channel.LocalAddress.Uri;
				m_UploadListener = new HttpListener();
				// The host's HTTP endpoints already hold the port on every address; the listener shares it.
				m_UploadListener.Prefixes.Add(string.Format("http://+:{0}/{1}/", local.Port, UploadPath));
				m_UploadListener.Start();
				HttpListener listener = m_UploadListener;
				context.Host.Closed += (sender, args) => listener.Close();
				new Thread(() => ReceiveChunks(listener)) { IsBackground = true }.Start();
			}
		}

		void ReceiveChunks(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext request;
				try
				{
					request = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				string tempFile;
				lock (m_Lock)
				{
					m_Uploads.TryGetValue(UploadKey(request.Request.Url.AbsolutePath.TrimStart('/')), out tempFile);
				}
				if (tempFile == null || request.Request.HttpMethod != "POST")
				{
					request.Response.StatusCode = (int)HttpStatusCode.NotFound;
				}
				else
				{
					using (var file = new FileStream(tempFile, FileMode.Append, FileAccess.Write))
					{
						request.Request.InputStream.CopyTo(file);
					}
				}
				request.Response.Close();
			}
		}
	}
}
