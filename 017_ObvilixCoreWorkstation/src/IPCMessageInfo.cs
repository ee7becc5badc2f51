using System;

namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// This class contains information about the current inbound IPC message including who sent
	/// it and how it was sent.
	/// </summary>
	public class IPCMessageInfo
	{
		/// <summary>
		/// Gets a value indicating whether the message originated in this AppDomain
		/// </summary>
		/// <value><c>true</c> if this instance is local; otherwise, <c>false</c>.</value>
		public virtual bool IsLocal { get { return false; } }

		/// <summary>
		/// Determines whether this instance has source.
		/// </summary>
		/// <returns><c>true</c> if this instance has source; otherwise, <c>false</c>.</returns>
		public virtual bool HasSource { get { return IPCServiceInfo.Anonymous.Equals(Source) == false; } }

		/// <summary>
		/// Gets whether this message originated in the CoreServer. This allows callers to make
		/// decisions about who should act on this message or whether it should be visible to certain users.
		/// </summary>
		/// <returns><c>true</c> if [has core server origin]; otherwise, <c>false</c>.</returns>
		public virtual bool HasCoreServerOrigin()
		{
			return false;
		}

		/// <summary>
		/// Gets the source.
		/// </summary>
		/// <value>The source.</value>
		public virtual IPCServiceInfo Source { get; protected set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="IPCMessageInfo"/> class.
		/// </summary>
		protected internal IPCMessageInfo()
		{
			Source = IPCServiceInfo.Anonymous;
		}



		/// <summary>
		/// Compares the specified <see cref="System.Object" /> to equality.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object" /> to compare.</param>
		/// <returns>true if the specified <see cref="System.Object" /> is equal to this instance; otherwise, false.</returns>
		public override bool Equals(object obj)
		{
			if (obj == this)
			{
				return true;
			}

			IPCMessageInfo info = obj as IPCMessageInfo;
			if (info == null)
			{
				return false;
			}

			return info.IsLocal == IsLocal &&
				   info.Source.Equals(Source) &&
				   info.HasCoreServerOrigin() == HasCoreServerOrigin();
		}



		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
		public override int GetHashCode()
		{
			if (HasCoreServerOrigin())
			{
				return 1;
			}

			if (IsLocal)
			{
				return 2;
			}

			return Source.Name.GetHashCode();
		}

		/// <summary>
		/// Returns a String that represents the current Object.
		/// </summary>
		/// <returns>String.</returns>
		public override string ToString()
		{
			if (HasCoreServerOrigin())
			{
				return "CoreServer";
			}

			if (IsLocal)
			{
				return "Local";
			}

			return Source.Name;
		}
	}
}
