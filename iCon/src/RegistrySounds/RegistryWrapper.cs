/*
 * Reads, saves, mutes and restores the sound file assigned to each sound event for the current
 * user, kept in the registry under the prefix path. GetSystemSound fills a DataSet table named
 * "soundtable", with one row per event of event name and file path. SaveSystemSound writes that
 * table to XML and LoadSystemSound reads it back. SetSystemSound writes each row's path back to
 * the registry, and MuteSystemSound writes an empty path for each event instead. Either
 * GetSystemSound or LoadSystemSound must run before SetSystemSound or MuteSystemSound, because
 * both use Tables[0].
 */
using System;
using System.Data;
using Microsoft.Win32;

namespace RegistrySounds
{
    public class RegistryWrapper
    {
        /// <summary>
        /// Holds the captured name-and-path table that every other method reads or fills.
        /// </summary>
        private DataSet sounds;
        private String hivePrefix="AppEvents\\Schemes\\Apps\\.Default\\";
        private String hiveSuffix = "\\.current";

        public RegistryWrapper()
        {
            sounds = new DataSet();
        }

        /// <summary>
        /// Builds the path of the key holding an event's current sound; for the event "Name" it
        /// gives the prefix, then "Name", then "\.current".
        /// </summary>
        private String getRegKeyPath(String s)
        {
            return hivePrefix + s + hiveSuffix;
        }

        //constructs a keyset of the system sounds
        //collects the path to the sound maped to the event
        public void GetSystemSound()  
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(hivePrefix);
            String[] soundNames = rk.GetSubKeyNames();
            rk.Close();

            // Dropping the old table first keeps repeated calls from leaving extra tables, so
            // Tables[0] stays the fresh capture.
            sounds.Tables.Clear();
            DataTable soundtable = new DataTable("soundtable");
            soundtable.Columns.Add(new DataColumn("soundregpath"));
            soundtable.Columns.Add(new DataColumn("soundfilepath"));
            sounds.Tables.Add(soundtable);

            foreach (String entry in soundNames)
            {
                // An event with no ".current" subkey makes OpenSubKey return null, and a
                // non-string default value makes the cast fail; both exceptions land in the empty
                // catch, so that event gets no row and the loop goes on.
                try
                {
                    using (RegistryKey rkSound = Registry.CurrentUser.OpenSubKey(getRegKeyPath(entry)))
                        soundtable.Rows.Add(
                            new Object[] { 
                                entry, 
                                (String)rkSound.GetValue("")
                            }
                        );
                }
                catch
                {
                }
            }

        }
        public void SaveSystemSound(String savePath)
        {
            sounds.WriteXml(savePath);
        }
        public void LoadSystemSound(String savePath)
        {
            sounds.ReadXml(savePath);
        }

        /// <summary>
        /// Opens each key for writing and sets its default value to the row's path; a row whose key
        /// is missing or can't be written is skipped.
        /// </summary>
        public void SetSystemSound()
        {
            int i = 0;
            i = sounds.Tables[0].Rows.Count;
            for (int j=0;j<i;j++)
            {
                try
                {
                    DataRow r = sounds.Tables[0].Rows[j];

                    String soundname = r[0].ToString();
                    String soundpath = r[1].ToString();
                    using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(getRegKeyPath(soundname), true))
                        rk.SetValue("", soundpath, RegistryValueKind.String);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Walks the same rows as SetSystemSound but writes an empty default value, so the events
        /// have no sound file until a restore.
        /// </summary>
        public void MuteSystemSound()
        {
            int i = 0;
            i = sounds.Tables[0].Rows.Count;
            for (int j = 0; j < i; j++)
            {
                try
                {
                    DataRow r = sounds.Tables[0].Rows[j];

                    String soundname = r[0].ToString();
                    String soundpath = r[1].ToString();
                    using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(getRegKeyPath(soundname), true))
                        rk.SetValue("", "",RegistryValueKind.String);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The order matters: the saved XML must be loaded before SetSystemSound writes its rows
        /// back to the registry.
        /// </summary>
        public void RestoreSystemSound(String savePath)
        {
            LoadSystemSound(savePath);
            SetSystemSound();
        }
    }
}
