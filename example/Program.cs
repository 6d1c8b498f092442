// The host's part, as a short example: opens the AJA property page for a mode, with
// the stored settings given as NAME=VALUE pairs, and prints what is stored after OK.
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using CalsaVel.RaldaVo.ExternalVideoDevice;

namespace CalsaVel.RaldaVo.Aja.Example
{
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			// Compares lowercased enum names with the argument exactly as typed, so "capture"
			// matches but "Capture" does not. No argument or no match gives null.
			var mode = args.Length == 0 ? null : Enum.GetNames(typeof(DeviceMode)).FirstOrDefault(
				name => name.ToLowerInvariant() == args[0]);
			if (mode == null)
			{
				Console.Error.WriteLine("usage: AjaExample.exe capture|print|preview [NAME=VALUE ...]");
				// Exit code 2 means bad usage; Cancel and OK both return 0.
				return 2;
			}

			IAjaManagedClassFactory factory = new AjaManagedClassFactory();
			// The factory takes the UI culture's LCID before it creates the page.
			factory.Initialize(CultureInfo.CurrentUICulture.LCID);
			IAjaVideoProperties page;
			factory.GetPropertyPage(out page);
			page.Initialize((DeviceMode) Enum.Parse(typeof(DeviceMode), mode));
			page.InitSourceType(AjaSourceType.SDI);
			page.InitSourceType(AjaSourceType.HDMI);
			foreach (AjaVideoConfigID id in Enum.GetValues(typeof(AjaVideoConfigID)))
			{
				page.InitVideoConfig(id);
			}
			foreach (AjaAudioConfigID id in Enum.GetValues(typeof(AjaAudioConfigID)))
			{
				// Formats whose names end in _10 or _12, e.g. Hz48000_24_12, are offered only for
				// SDI; all others are offered for every source.
				var sdiOnly = id.ToString().EndsWith("_10") || id.ToString().EndsWith("_12");
				page.InitAudioConfig(id, sdiOnly ? AjaSourceTypeFlags.SDI : AjaSourceTypeFlags.All);
			}
			foreach (AjaTimecodeSource source in Enum.GetValues(typeof(AjaTimecodeSource)))
			{
				page.InitTimecodeSource(source);
			}

			var settings = new Settings();
			// A split limit of 2 keeps later '=' in the value: "A=B=C" stores "B=C" under A. An
			// argument without '=' gives one element, and pair[1] throws IndexOutOfRangeException.
			foreach (var pair in args.Skip(1).Select(arg => arg.Split(new[] { '=' }, 2)))
			{
				settings.Values[pair[0]] = pair[1];
			}
			var control = (ManagedPropertyPage) page;
			control.SetObject(settings);
			control.Dock = DockStyle.Fill;

			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var apply = new Button { Text = "Apply", Enabled = false };
			apply.Click += (sender, e) => control.Apply();
			// Apply stays enabled only while the page reports unsaved edits.
			control.PageDirtyChanged += (sender, e) => apply.Enabled = control.PageDirty;
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36,
				FlowDirection = FlowDirection.RightToLeft };
			buttons.Controls.AddRange(new Control[] { apply, cancel, ok });

			var dialog = new Form { Text = "AJA " + mode, AcceptButton = ok, CancelButton = cancel,
				ClientSize = new Size(control.Width, control.Height + buttons.Height) };
			dialog.Controls.Add(control);
			dialog.Controls.Add(buttons);
			if (dialog.ShowDialog() != DialogResult.OK)
			{
				return 0;
			}
			// OK only closes the dialog, so Apply is called here to write the page into settings
			// before they are printed.
			control.Apply();
			foreach (var pair in settings.Values)
			{
				Console.WriteLine(pair.Key + "=" + pair.Value);
			}
			return 0;
		}
	}
}
