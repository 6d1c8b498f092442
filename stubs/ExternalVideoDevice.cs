// A small stand-in for the host application's managed device SDK
// (CalsaVel.RaldaVo.ExternalVideoDevice), which is not in this repository:
// only the members that the AJA plug-in calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace CalsaVel.RaldaVo.ExternalVideoDevice
{
	public enum DeviceMode
	{
		Capture,
		Print,
		Preview
	}

	public interface IMessage
	{
	}

	public interface IMessageRecipient
	{
		void ReceiveMessage(IMessage msg);
	}

	public class HandlerLock
	{
		int myCount = 0;

		public bool Locked
		{
			get { return 0 < myCount; }
		}

		public IDisposable Lock()
		{
			myCount++;
			return new Holder(this);
		}

		class Holder: IDisposable
		{
			HandlerLock myOwner;

			public Holder(HandlerLock owner)
			{
				myOwner = owner;
			}

			public void Dispose()
			{
				if (myOwner != null)
				{
					myOwner.myCount--;
					myOwner = null;
				}
			}
		}
	}

	// The host's store of device settings, kept as invariant text by name.
	// The flags name the device mode; the names already differ by mode.
	public class Settings
	{
		class ChangeMessage: IMessage
		{
		}

		public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
		public readonly Dictionary<string, string> Defaults = new Dictionary<string, string>();

		List<IMessageRecipient> myRecipients = new List<IMessageRecipient>();

		public void BeginNotifications(IMessageRecipient recipient)
		{
			myRecipients.Add(recipient);
		}

		public void EndNotifications(IMessageRecipient recipient)
		{
			myRecipients.Remove(recipient);
		}

		public bool GetBool(string name, UInt32 flags) { return Get<bool>(name); }
		public int GetInt32(string name, UInt32 flags) { return Get<int>(name); }
		public UInt32 GetUInt32(string name, UInt32 flags) { return Get<UInt32>(name); }
		public double GetDouble(string name, UInt32 flags) { return Get<double>(name); }

		public int GetInt32Default(string name, UInt32 flags)
		{
			return Parse<int>(Defaults, name);
		}

		public void SetBool(string name, UInt32 flags, bool value) { Set(name, value); }
		public void SetInt32(string name, UInt32 flags, int value) { Set(name, value); }
		public void SetUInt32(string name, UInt32 flags, UInt32 value) { Set(name, value); }
		public void SetDouble(string name, UInt32 flags, double value) { Set(name, value); }

		T Get<T>(string name)
		{
			return Values.ContainsKey(name) ? Parse<T>(Values, name) : Parse<T>(Defaults, name);
		}

		static T Parse<T>(Dictionary<string, string> values, string name)
		{
			string text;
			if (!values.TryGetValue(name, out text))
			{
				return default(T);
			}
			return (T) Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
		}

		void Set(string name, object value)
		{
			Values[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
			foreach (var recipient in myRecipients.ToArray())
			{
				recipient.ReceiveMessage(new ChangeMessage());
			}
		}
	}

	// The base of a device's property page, which the host shows in its settings dialog.
	public class ManagedPropertyPage: UserControl
	{
		public static readonly Size DefaultPageSize = new Size(400, 300);

		protected HandlerLock myIgnorePageDirty = new HandlerLock();

		public event EventHandler PageDirtyChanged;

		public bool PageDirty { get; private set; }

		protected void OnPageDirty()
		{
			if (!myIgnorePageDirty.Locked)
			{
				SetPageDirty(true);
			}
		}

		public virtual void SetObject(object pUnk)
		{
		}

		public virtual void Apply()
		{
			SetPageDirty(false);
		}

		void SetPageDirty(bool dirty)
		{
			this.PageDirty = dirty;
			if (PageDirtyChanged != null)
			{
				PageDirtyChanged(this, EventArgs.Empty);
			}
		}
	}
}
