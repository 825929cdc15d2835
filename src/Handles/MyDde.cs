/*
 * Immutable event-argument types carry DDE data: a text string, a native handle, or a resource
 * record that adds name, path, enabled flag, offset and length to a handle. All derive from
 * DdePacket, whose ToString reflects over public properties, so new properties appear in the
 * summary automatically.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace Handles
{
	// Internal wrapper for a Native DDE Pointer
	abstract class NativeHandleBase : Packets.DdePacket
	{
		// This is the actual wrapped DDE object
		nint handle;

		// Accepts pointer to native DDE Object
		public NativeHandleBase(nint handle)
		{
			// Stored as given with no check, so a zero handle is accepted.
			this.handle = handle;
		}
		
		// Accessor - return native dde object
		public nint Handle
		{
			get { return handle; }
		}
	}
}

namespace Texts
{
	sealed class TextEventArgs : Packets.DdePacket
	{
		private string text;

		public TextEventArgs(string text)
		{
			this.text = text;
		}

		public string Text
		{
			get { return text; }
		}
	}
}

namespace Resources
{
	/// <summary>
	/// Inherits Handle, so its ToString lists Handle alongside the five resource properties.
	/// </summary>
	sealed class ResourceEntry : Handles.NativeHandleBase
	{
		private string name;
		private string path;
		private bool isEnabled;
		private nint offset;
		private nint length;

		// ctor
		public ResourceEntry(string name, string path, bool isEnabled, nint offset, nint length, nint handle) : base(handle)
		{
			this.name = name;
			this.path = path;
			this.isEnabled = isEnabled;

			this.offset = offset;
			this.length = length;
		}

		public string Name
		{
			get { return name; }
		}

		public string Path
		{
			get { return path; }
		}

		public bool IsEnabled
		{
			get { return isEnabled; }
		}

		public nint Offset
		{
			get { return offset; }
		}

		public nint Length
		{
			get { return length; }
		}
	}
}

namespace Packets
{
	// Base Class for DDE Packets
	abstract class DdePacket : System.EventArgs
	{
		protected DdePacket()
		{
		}

		public override string ToString()
		{

			// A packet with no public properties returns this empty string.
			string result = "";
			PropertyInfo[] properties = this.GetType().GetProperties();

			foreach (PropertyInfo property in properties) {
				// An empty result marks the first property, which gets no leading separator;
				// TextEventArgs("hi") yields "Text: hi".
				if (result.Length == 0)
					result += property.Name + ": " + property.GetValue(this, null);
				else
					result += ", " + property.Name + ": " + property.GetValue(this, null);
			}
			return result;
		}
	}
}
