/*
 * Checks that RegistryWrapper can mute the current user's system sounds and later restore them
 * from a file. It uses two event keys with GUID names, created under the default sound scheme. A
 * second, fresh wrapper does the restore, so the saved file alone must carry the sound paths.
 */
using System;
using System.IO;
using Microsoft.Win32;
using RegistrySounds;
using Xunit;

namespace iCon.Tests
{
    public class RegistryWrapperTests
    {
        const string sDefault = "AppEvents\\Schemes\\Apps\\.Default\\";

        [Fact]
        public void MutedSoundsComeBackThroughTheSavedFile()
        {
            string[] sEvents = { "iConTestA" + Guid.NewGuid().ToString("N"), "iConTestB" + Guid.NewGuid().ToString("N") };
            string sFile = Path.GetTempFileName();
            try
            {
                for (int i = 0; i < sEvents.Length; i++)
                {
                    // Each event gets a .current subkey whose default value is the sound path.
                    using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(sDefault + sEvents[i] + "\\.current"))
                        rk.SetValue("", "/sounds/" + i + ".wav");
                }
                RegistryWrapper wrapper = new RegistryWrapper();
                wrapper.GetSystemSound();
                wrapper.MuteSystemSound();
                // Muting must leave an empty string in each default value, not remove it, since a
                // removed value would read as null.
                Assert.Equal(new[] { "", "" }, ReadSounds(sEvents));

                wrapper.SaveSystemSound(sFile);
                RegistryWrapper loaded = new RegistryWrapper();
                loaded.RestoreSystemSound(sFile);
                Assert.Equal(new[] { "/sounds/0.wav", "/sounds/1.wav" }, ReadSounds(sEvents));
            }
            finally
            {
                // The false argument stops the delete from throwing if setup failed before a key
                // existed.
                foreach (string sEvent in sEvents) Registry.CurrentUser.DeleteSubKeyTree(sDefault + sEvent, false);
                File.Delete(sFile);
            }
        }

        static string[] ReadSounds(string[] sEvents)
        {
            return Array.ConvertAll(sEvents, s => (string)Registry.CurrentUser.OpenSubKey(sDefault + s + "\\.current").GetValue(""));
        }
    }
}
