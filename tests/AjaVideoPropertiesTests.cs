/*
 * Tests the AJA property page along the path the host takes. The class factory creates the page,
 * which is filled with sources, video and audio configs and timecode sources, given a Settings
 * object and shown on a form. Each test seeds Settings.Values as invariant text, opens one mode
 * and finds controls by type and order. It then edits them, calls Apply and compares the stored
 * strings joined by "|". xUnit builds a new instance for each test, so every test starts from an
 * empty form and empty settings.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using CalsaVel.RaldaVo.ExternalVideoDevice;
using Xunit;

// Mono's Windows Forms is not safe across threads.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalsaVel.RaldaVo.Aja.Tests
{
	public class AjaVideoPropertiesTests: IDisposable
	{
		/// <summary>
		/// Disposing the form also disposes the page added to it in Open, so Dispose frees both.
		/// </summary>
		Form myForm = new Form();
		Settings mySettings = new Settings();
		/// <summary>
		/// Set only by Open, so Find, Shown and Stored must be called after it.
		/// </summary>
		AjaVideoProperties myPage;

		public void Dispose()
		{
			myForm.Dispose();
		}

		// Opens the page as the host does: from the class factory, filled, given settings and shown.
		void Open(DeviceMode mode)
		{
			IAjaManagedClassFactory factory = new AjaManagedClassFactory();
			IAjaVideoProperties page;
			factory.GetPropertyPage(out page);
			page.Initialize(mode);
			page.InitSourceType(AjaSourceType.SDI);
			page.InitSourceType(AjaSourceType.HDMI);
			foreach (AjaVideoConfigID id in Enum.GetValues(typeof(AjaVideoConfigID)))
			{
				page.InitVideoConfig(id);
			}
			// Only three audio formats are offered, and the _12 one is offered on SDI alone. So
			// the audio box has three items while SDI is selected and two while HDMI is.
			page.InitAudioConfig(AjaAudioConfigID.Hz48000_16_2, AjaSourceTypeFlags.All);
			page.InitAudioConfig(AjaAudioConfigID.Hz48000_24_8, AjaSourceTypeFlags.All);
			page.InitAudioConfig(AjaAudioConfigID.Hz48000_24_12, AjaSourceTypeFlags.SDI);
			foreach (AjaTimecodeSource source in Enum.GetValues(typeof(AjaTimecodeSource)))
			{
				page.InitTimecodeSource(source);
			}
			// The factory's object is used both through the interface and as the page control; the
			// cast throws if it is not an AjaVideoProperties.
			myPage = (AjaVideoProperties) page;
			myPage.SetObject(mySettings);
			myForm.Controls.Add(myPage);
			myForm.Show();
		}

		/// <summary>
		/// Looks only at direct children of the page's first control, in collection order. The test
		/// indices depend on that order, e.g. in Capture boxes[0..3] are source, video config,
		/// audio config and timecode, as the assertion in CaptureShowsAndWritesItsSettings shows.
		/// </summary>
		T[] Find<T>()
		{
			return myPage.Controls[0].Controls.OfType<T>().ToArray();
		}

		string Shown()
		{
			return string.Join("|", Find<ComboBox>().Select(box => box.Text));
		}

		/// <summary>
		/// Reads Values directly, so a name that Apply did not write throws KeyNotFoundException
		/// instead of comparing.
		/// </summary>
		string Stored(params string[] names)
		{
			return string.Join("|", names.Select(name => mySettings.Values[name]));
		}

		[Fact]
		public void ResourceStringsComeFromTheResourceSet()
		{
			IAjaManagedClassFactory factory = new AjaManagedClassFactory();
			factory.Initialize(CultureInfo.GetCultureInfo("en-US").LCID);
			string label, name;
			// Under en-US a label key resolves to its text and a video config name resolves to
			// itself.
			factory.GetResourceString("lblGenlock", out label);
			factory.GetResourceString("HD_1080_5994i", out name);
			Assert.Equal("Genlock", label);
			Assert.Equal("HD_1080_5994i", name);
		}

		[Fact]
		public void CaptureShowsAndWritesItsSettings()
		{
			// Source "1" is expected to show HDMI, the second source added in Open. Audio "9" is
			// expected to show Hz48000_24_8 although the list has three items, so audio values are
			// stored as IDs rather than list positions.
			mySettings.Values["CaptureSourceType"] = "1";
			mySettings.Values["CaptureVideoConfigID"] = "14";
			mySettings.Values["CaptureAudioConfigID"] = "9";
			mySettings.Values["CaptureUsePSF"] = "True";
			mySettings.Values["CaptureTimecodeSource"] = "2";
			mySettings.Values["CaptureTimecodeOffset"] = "-5";
			Open(DeviceMode.Capture);
			var boxes = Find<ComboBox>();
			var checks = Find<CheckBox>();
			var offset = Find<NumericUpDown>()[0];
			Assert.Equal("HDMI|HD_1080_5994i|Hz48000_24_8|RP188", Shown());
			Assert.True(checks[0].Checked && !checks[1].Checked);
			Assert.Equal(-5, offset.Value);

			// The source is set to SDI first so that the audio box holds all three formats and
			// index 2 (Hz48000_24_12) exists.
			boxes[0].SelectedIndex = 0;
			boxes[1].SelectedIndex = 6;
			boxes[2].SelectedIndex = 2;
			boxes[3].SelectedIndex = 1;
			checks[0].Checked = false;
			checks[1].Checked = true;
			offset.Value = 7;
			myPage.Apply();
			// Index 6 in the video box stores 6 because every video config is added in enum order.
			// Audio index 2 stores 11, the ID of Hz48000_24_12. The two check boxes are PSF then
			// 10-bit.
			Assert.Equal("0|6|11|False|True|1|7", Stored("CaptureSourceType", "CaptureVideoConfigID",
				"CaptureAudioConfigID", "CaptureUsePSF", "CaptureUse10Bit", "CaptureTimecodeSource", "CaptureTimecodeOffset"));
		}

		[Fact]
		public void PrintShowsAndWritesItsSettings()
		{
			mySettings.Values["PrintSourceType"] = "1";
			mySettings.Values["PrintVideoConfigID"] = "15";
			mySettings.Values["PrintAudioConfigID"] = "9";
			// The engage delay name carries no Print prefix, unlike the other Print settings.
			mySettings.Values["RecordEngageDelay"] = "1.5";
			mySettings.Values["PrintUse10Bit"] = "True";
			mySettings.Values["PrintGenlock"] = "1";
			Open(DeviceMode.Print);
			var boxes = Find<ComboBox>();
			var checks = Find<CheckBox>();
			var delay = Find<NumericUpDown>()[0];
			Assert.Equal("HDMI|HD_1080_5000i|Hz48000_24_8|RefIn", Shown());
			Assert.True(!checks[0].Checked && checks[1].Checked);
			Assert.Equal(1.5m, delay.Value);

			boxes[0].SelectedIndex = 0;
			boxes[1].SelectedIndex = 3;
			boxes[2].SelectedIndex = 0;
			boxes[3].SelectedIndex = 2;
			checks[0].Checked = true;
			checks[1].Checked = false;
			delay.Value = 2.5m;
			myPage.Apply();
			// In Print the fourth box is genlock: stored "1" shows RefIn and index 2 stores 2.
			Assert.Equal("0|3|0|2.5|True|False|2", Stored("PrintSourceType", "PrintVideoConfigID",
				"PrintAudioConfigID", "RecordEngageDelay", "PrintUsePSF", "PrintUse10Bit", "PrintGenlock"));
		}

		[Fact]
		public void PreviewShowsAndWritesItsSettings()
		{
			mySettings.Values["PreviewFormatLock"] = "True";
			mySettings.Values["PreviewVideoConfigID"] = "35";
			mySettings.Values["PreviewLatencyFrames"] = "3";
			mySettings.Values["PreviewUsePSF"] = "True";
			mySettings.Values["PreviewGenlock"] = "2";
			Open(DeviceMode.Preview);
			// Preview has no source box. With FormatLock True the second radio is expected to be
			// checked, and checking the first stores False.
			var radios = Find<RadioButton>();
			var checks = Find<CheckBox>();
			var latency = Find<NumericUpDown>()[0];
			Assert.Equal("UHD_2160p_2398|VideoIn", Shown());
			Assert.True(!radios[0].Checked && radios[1].Checked);
			Assert.True(checks[0].Checked && !checks[1].Checked);
			Assert.Equal(3, latency.Value);

			radios[0].Checked = true;
			Find<ComboBox>()[0].SelectedIndex = 1;
			latency.Value = 12;
			checks[0].Checked = false;
			checks[1].Checked = true;
			Find<ComboBox>()[1].SelectedIndex = 0;
			myPage.Apply();
			Assert.Equal("False|1|12|False|True|0", Stored("PreviewFormatLock", "PreviewVideoConfigID",
				"PreviewLatencyFrames", "PreviewUsePSF", "PreviewUse10Bit", "PreviewGenlock"));
		}

		[Fact]
		public void AudioFormatsFollowTheSource()
		{
			Open(DeviceMode.Capture);
			var boxes = Find<ComboBox>();
			Assert.Equal(3, boxes[2].Items.Count);
			// Selecting HDMI drops the SDI-only format and keeps a selection still offered
			// (Hz48000_24_8). A selection that is not offered falls back to the first item, as the
			// second half expects.
			boxes[2].SelectedIndex = 1;
			boxes[0].SelectedIndex = 1;
			Assert.Equal(2, boxes[2].Items.Count);
			Assert.Equal("Hz48000_24_8", boxes[2].Text);

			boxes[0].SelectedIndex = 0;
			boxes[2].SelectedIndex = 2;
			boxes[0].SelectedIndex = 1;
			Assert.Equal("Hz48000_16_2", boxes[2].Text);
		}

		[Fact]
		public void AValueNoItemHasSelectsTheDefaultThenTheFirstItem()
		{
			// The video value 999 is not an item, so the default 16 is expected (HD_1080_2997p).
			// For the timecode neither the value nor the default is an item, so the first item,
			// RS422, is expected.
			mySettings.Values["CaptureVideoConfigID"] = "999";
			mySettings.Defaults["CaptureVideoConfigID"] = "16";
			mySettings.Values["CaptureTimecodeSource"] = "999";
			mySettings.Defaults["CaptureTimecodeSource"] = "998";
			Open(DeviceMode.Capture);
			Assert.Equal("SDI|HD_1080_2997p|Hz48000_16_2|RS422", Shown());
		}

		[Fact]
		public void OnlyTheCurrentSettingsRefreshThePage()
		{
			Open(DeviceMode.Capture);
			var psf = Find<CheckBox>()[0];
			// A setter on the settings the page holds notifies the page, which is expected to
			// refresh. After SetObject switches to other settings, changes to the old ones must no
			// longer reach the page.
			mySettings.SetBool("CaptureUsePSF", 4, true);
			Assert.True(psf.Checked);

			myPage.SetObject(new Settings());
			mySettings.SetBool("CaptureUsePSF", 4, false);
			Assert.True(psf.Checked);
		}

		[Fact]
		public void LoadingLeavesThePageCleanAndAnEditMarksItDirty()
		{
			Open(DeviceMode.Print);
			// Loading values into the controls must not mark the page dirty; a user edit
			// afterwards must.
			Assert.False(myPage.PageDirty);
			Find<CheckBox>()[1].Checked = true;
			Assert.True(myPage.PageDirty);
		}
	}
}
