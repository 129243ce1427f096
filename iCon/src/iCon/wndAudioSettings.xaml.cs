/*
 * Dialog that edits the quality, channel, bitrate and sample-rate choices stored in an XML audio
 * profile file. On load it copies the output format from the main window and fills the combos from
 * the profile's value lists and stored choices. It then disables OK so that only later user
 * changes enable it. Changing quality presets the channels and bitrate, and changing channels
 * shows either the mono or the stereo bitrate items. OK reloads the profile from disk, writes the
 * selected indices back into its attributes, saves it and asks the main window's audio control to
 * read it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml;
using System.Text.RegularExpressions; 

namespace iCon
{
	/// <summary>
	/// Interaction logic for wndAudioSettings.xaml
	/// </summary>
	public partial class wndAudioSettings : Window
	{
        /// <summary>
        /// This is null when the application's main window is not a Window1. Window_Loaded reads it
        /// inside a try block.
        /// </summary>
        Window1 mainWindow = null;
        /// <summary>
        /// The file read by SyncAudioProfile and overwritten by SaveAudioProfile. When it is null,
        /// loading is skipped and the XAML defaults stay.
        /// </summary>
        string sProfilePath = null;

		public wndAudioSettings(string profilepath)
		{
			this.InitializeComponent();
            mainWindow = Application.Current.MainWindow as Window1;
            this.Owner = mainWindow;
            sProfilePath = profilepath;
		}

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.txtOutputFormat.Text = mainWindow.ucConvertAudio.comboFormat.Text;
            }
            catch { /* to make sure that there is an output format */}
            SyncAudioProfile(sProfilePath);
            if (comboQuality.SelectedIndex == 3)
            {
                settingsPanel.IsEnabled = true;
            }
            else
            {
                settingsPanel.IsEnabled = false;
            }
            // SyncAudioProfile sets combo selections, which fire the SelectionChanged handlers
            // that enable OK. Disabling OK afterwards means only user edits enable it.
            btnOK.IsEnabled = false;
        }

        private void SyncAudioProfile(string profilepath)
        {
            if (profilepath == null)
                return;


            XmlDocument doc = new XmlDocument();
            doc.Load(profilepath);

            XmlElement root = doc.DocumentElement;
            XmlNode node = null;

            // Fallback when the stored number is outside the item range. A missing attribute or
            // non-numeric text throws instead. Setting it runs comboQuality_SelectionChanged,
            // whose channel and bitrate presets the later steps replace with profile values.
            comboQuality.SelectedIndex = 1;
            string sQuality = root.SelectSingleNode("m_CmDevice/@dwDescrSID").Value;
            int nQuality = System.Convert.ToInt32(sQuality, 10);
            if (nQuality >= 0 && nQuality < comboQuality.Items.Count)
                comboQuality.SelectedIndex = nQuality;

            node = root.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            // Only the first encoder under vEncoders is read, here and for bitrate and sample
            // rate, and SaveAudioProfile writes to the same one.
            node = node.FirstChild;
            string sChannelMode = node.SelectSingleNode("eStereoMode/@dwUserChoice").Value;
            // Stored mode "3" maps to channel item 0 and any other value maps to item 1. Saving
            // writes "3" or "0", so any other stored value comes back as "0".
            if (sChannelMode != "3")
            {
                comboChannels.SelectedIndex = 1;
            }
            else
                comboChannels.SelectedIndex = 0;
            comboBitrate.Items.Clear();


            node = root.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            node = node.FirstChild;
            string sBitrateRange = null; 
            try
            {
                // A missing vBitrate/@vlValues gives a null node. The resulting exception is
                // swallowed, so sBitrateRange stays null.
                sBitrateRange = node.SelectSingleNode("vBitrate/@vlValues").Value;
            }
            catch (Exception)
            { }
            if (sBitrateRange != null) 
            {
                comboBitrate.IsEnabled = true;
                MatchCollection m;
                // Each match starts at a word character and runs up to the next semicolon, so
                // "32;64;128" yields "32", "64" and "128", with separators and leading spaces
                // skipped.
                m = Regex.Matches(sBitrateRange, @"(\w)([^;]*)");
                for (int i = 0; i < m.Count; i++)
                {
                    string sBitrateItem = m[i].Value;
                    // ComboBoxItems are used so that their Visibility can be switched for each
                    // channel mode.
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = sBitrateItem; 
                    comboBitrate.Items.Add(cbi);
                }
                comboBitrate.SelectedIndex = m.Count - 1;
            }
            else
            {
                // This is a plain string, not a ComboBoxItem, so the channel handler's casts fail
                // on it and its try block swallows that.
                comboBitrate.Items.Add("-");
                comboBitrate.IsEnabled = false;
            }
            // Items 0–2 are the mono bitrates and 3–5 the stereo ones (Stereo is channel index 1).
            // The bitrate list must hold at least six ComboBoxItems; a profile without a list has
            // only the "-" item and no stored choice to show.
            if (sBitrateRange != null)
            {
                if (comboChannels.SelectedIndex == 1)
                {
                    ((ComboBoxItem)comboBitrate.Items[0]).Visibility = System.Windows.Visibility.Collapsed;
                    ((ComboBoxItem)comboBitrate.Items[1]).Visibility = System.Windows.Visibility.Collapsed;
                    ((ComboBoxItem)comboBitrate.Items[2]).Visibility = System.Windows.Visibility.Collapsed;
                    ((ComboBoxItem)comboBitrate.Items[3]).Visibility = System.Windows.Visibility.Visible;
                    ((ComboBoxItem)comboBitrate.Items[4]).Visibility = System.Windows.Visibility.Visible;
                    ((ComboBoxItem)comboBitrate.Items[5]).Visibility = System.Windows.Visibility.Visible;
                    comboBitrate.SelectedIndex = 4;
                }
                else
                {
                    ((ComboBoxItem)comboBitrate.Items[0]).Visibility = System.Windows.Visibility.Visible;
                    ((ComboBoxItem)comboBitrate.Items[1]).Visibility = System.Windows.Visibility.Visible;
                    ((ComboBoxItem)comboBitrate.Items[2]).Visibility = System.Windows.Visibility.Visible;
                    ((ComboBoxItem)comboBitrate.Items[3]).Visibility = System.Windows.Visibility.Collapsed;
                    ((ComboBoxItem)comboBitrate.Items[4]).Visibility = System.Windows.Visibility.Collapsed;
                    ((ComboBoxItem)comboBitrate.Items[5]).Visibility = System.Windows.Visibility.Collapsed;
                    comboBitrate.SelectedIndex = 1;
                }
                // The stored lUserChoice index replaces the default 4 or 1 chosen just above.
                string sBitrate = node.SelectSingleNode("vBitrate/@lUserChoice").Value;
                int nBitrate = System.Convert.ToInt32(sBitrate, 10);
                comboBitrate.SelectedIndex = nBitrate;
            }

                comboSamplerate.Items.Clear();
                node = root.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
                node = node.FirstChild;
                // There is no try block here, so a profile without vSampletrate/@vlValues or
                // lUserChoice throws out of SyncAudioProfile and out of Window_Loaded.
                string sSamplerateRange = node.SelectSingleNode("vSampletrate/@vlValues").Value;
                MatchCollection n;
                n = Regex.Matches(sSamplerateRange, @"(\w)([^;]*)");
                comboSamplerate.Items.Clear();
                for (int i = 0; i < n.Count; i++)
                {
                    string sSamplerateItem = n[i].Value;
                    comboSamplerate.Items.Add(sSamplerateItem);
                }
                comboSamplerate.SelectedIndex = n.Count - 1;
                string sSamplerate = node.SelectSingleNode("vSampletrate/@lUserChoice").Value;
                int nSamplerate = System.Convert.ToInt32(sSamplerate, 10);
                comboSamplerate.SelectedIndex = nSamplerate;
         }

        /// <summary>
        /// The profile is loaded again from disk so that attributes this dialog does not show are
        /// kept. Only the chosen indices are set, and the file is saved to the same path.
        /// </summary>
        private void SaveAudioProfile()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(sProfilePath);
            XmlElement root = doc.DocumentElement;

            // The quality item index is stored as dwDescrSID, the value that SyncAudioProfile
            // reads back.
            root.SelectSingleNode("m_CmDevice/@dwDescrSID").Value = comboQuality.SelectedIndex.ToString();
            XmlNode ve;
            XmlNode node;
            ve = root.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            ve = ve.FirstChild;

            node = ve.SelectSingleNode("eStereoMode/@dwUserChoice");
            if (node != null)
            {
                if (this.comboChannels.SelectedIndex == 0)
                    node.Value = "3";
                else 
                    node.Value = "0";
            }
            // A missing lUserChoice attribute leaves node null. The exception is swallowed and
            // that value is not written. The same holds for the sample rate below.
            try 
            {
                node = ve.SelectSingleNode("vBitrate/@lUserChoice");
                node.Value = comboBitrate.SelectedIndex.ToString();
            }
            catch { }
            try 
            {
                node = ve.SelectSingleNode("vSampletrate/@lUserChoice");
                node.Value = comboSamplerate.SelectedIndex.ToString();
            }
            catch { }

            // The save below runs only if sFileExt/@defValue exists. Otherwise reading Value
            // throws and nothing is written.
            XmlNode ext = root.SelectSingleNode("m_CmFile/sFileExt/@defValue");

            string sFilePath = ext.Value;
            doc.Save(sProfilePath);
        }

        private void comboQuality_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // IsInitialized is false while InitializeComponent applies XAML selections before the
            // named controls are ready, so those early events are ignored.
            if (!this.IsInitialized)
                return;
            // The settings panel is enabled only for quality item 3.
            settingsPanel.IsEnabled = false;
            if (comboQuality.SelectedIndex == 3)
            {
                settingsPanel.IsEnabled = true;
            }
            else if (comboQuality.SelectedIndex == 2)
            {
                // Setting channels first fires comboChannels_SelectionChanged, which shows the
                // stereo items and picks bitrate 4. The bitrate set afterwards overrides that, so
                // quality 2 ends at item 5, quality 1 at item 4 and quality 0 at item 3.
                comboChannels.SelectedIndex = 1;
                if (comboChannels.SelectedIndex == 1)
                {
                    comboBitrate.SelectedIndex = 5;
                }
                else
                    comboBitrate.SelectedIndex = 2;
            }
            else if (comboQuality.SelectedIndex == 1)
            {
                comboChannels.SelectedIndex = 1;
                if (comboChannels.SelectedIndex == 1)
                {
                    comboBitrate.SelectedIndex = 4;
                }
                else
                    comboBitrate.SelectedIndex = 1;
            }
            else if (comboQuality.SelectedIndex == 0)
            {
                comboChannels.SelectedIndex = 1;
                if (comboChannels.SelectedIndex == 1)
                {
                    comboBitrate.SelectedIndex = 3;
                }
                else
                    comboBitrate.SelectedIndex = 0;
            }
            btnOK.IsEnabled = true;
        }

        private void comboChannels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;
            // The casts and indices need at least six ComboBoxItems. With the "-" placeholder or a
            // shorter list, the exception is caught and OK is still enabled.
            try
            {
                if (this.comboChannels.SelectedIndex == 1)
                {
                    ((ComboBoxItem)comboBitrate.Items[0]).Visibility = System.Windows.Visibility.Collapsed;
                    ((ComboBoxItem)comboBitrate.Items[1]).Visibility = System.Windows.Visibility.Collapsed;
                    ((ComboBoxItem)comboBitrate.Items[2]).Visibility = System.Windows.Visibility.Collapsed;
                    ((ComboBoxItem)comboBitrate.Items[3]).Visibility = System.Windows.Visibility.Visible;
                    ((ComboBoxItem)comboBitrate.Items[4]).Visibility = System.Windows.Visibility.Visible;
                    ((ComboBoxItem)comboBitrate.Items[5]).Visibility = System.Windows.Visibility.Visible;
                    // Switching groups selects the middle item of the three now visible: 4 for
                    // stereo and 1 for mono.
                    comboBitrate.SelectedIndex = 4;
                }
                else
                {
                    ((ComboBoxItem)comboBitrate.Items[0]).Visibility = System.Windows.Visibility.Visible;
                    ((ComboBoxItem)comboBitrate.Items[1]).Visibility = System.Windows.Visibility.Visible;
                    ((ComboBoxItem)comboBitrate.Items[2]).Visibility = System.Windows.Visibility.Visible;
                    ((ComboBoxItem)comboBitrate.Items[3]).Visibility = System.Windows.Visibility.Collapsed;
                    ((ComboBoxItem)comboBitrate.Items[4]).Visibility = System.Windows.Visibility.Collapsed;
                    ((ComboBoxItem)comboBitrate.Items[5]).Visibility = System.Windows.Visibility.Collapsed;
                    comboBitrate.SelectedIndex = 1;
                }
            }
            catch
            { }
            btnOK.IsEnabled = true;
        }

        private void comboBitrate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;
            // Any bitrate or sample-rate change after load enables OK.
            btnOK.IsEnabled = true;
        }

        private void comboSamplerate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;
            btnOK.IsEnabled = true;
        }


        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Saving comes first so that the main window's SyncAudioProfile reads the updated
            // file.
            SaveAudioProfile();
            mainWindow.ucConvertAudio.SyncAudioProfile();
            this.Close();
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
        }
 
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Selecting quality 1 runs comboQuality_SelectionChanged, which presets stereo and
            // bitrate 4 and enables OK. If quality is already 1, no SelectionChanged fires and
            // nothing changes.
            this.comboQuality.SelectedIndex = 1;
        }       

	}
}
