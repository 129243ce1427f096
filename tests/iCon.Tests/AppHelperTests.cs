/*
 * Exercises AppHelper against the live current-user registry and the roaming application data
 * folder. Each test works under a section name made unique by a fresh GUID and deletes what it
 * created in a finally block. The registry path Software\\company\\title is rebuilt here from the
 * assembly's company and title attributes, and the cleanup deletes that key. The first test checks
 * that a multi-string value keeps no duplicates and that the data folder is created on request;
 * the second checks integer defaults and where string values land.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Ralbevel.Common;
using Xunit;

namespace iCon.Tests
{
    public class AppHelperTests
    {
        [Fact]
        public void MultiStringKeepsOneCopyAndDataFolderIsCreated()
        {
            Assembly asm = typeof(AppHelper).Assembly;
            string sCompany = ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyCompanyAttribute))).Company;
            string sTitle = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyTitleAttribute))).Title;
            string sKey = "Software\\" + sCompany + "\\" + sTitle;
            string sSection = "iConTests" + Guid.NewGuid().ToString("N");
            AppHelper helper = AppHelper.Instance;
            string sFolder = null;
            try
            {
                helper.AddRegistyMultiString(sSection, "Recent", "b");
                helper.AddRegistyMultiString(sSection, "Recent", "a");
                // Adding "b" a second time must leave the list at two entries, so the length of 2
                // below shows that duplicates are dropped rather than appended.
                helper.AddRegistyMultiString(sSection, "Recent", "b");
                Assert.Equal(2, helper.GetRegistyMultiString(sSection, "Recent").Length);
                Assert.True(helper.ExistsInRegistyMultiString(sSection, "Recent", "a"));
                Assert.True(helper.ExistsInRegistyMultiString(sSection, "Recent", "b"));
                Assert.False(helper.ExistsInRegistyMultiString(sSection, "Recent", "c"));

                // The second argument, true, asks for the folder to be created, which the
                // Directory.Exists check below relies on.
                sFolder = helper.GetUserProgramDataFolder(sSection, true);
                string sAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                Assert.Equal(Path.Combine(Path.Combine(Path.Combine(sAppData, sCompany), sTitle), sSection), sFolder);
                Assert.True(Directory.Exists(sFolder));
            }
            finally
            {
                // The false argument keeps the delete from throwing when an assert failed before
                // the key was ever written.
                Registry.CurrentUser.DeleteSubKeyTree(sKey + "\\" + sSection, false);
                if (sFolder != null && Directory.Exists(sFolder)) Directory.Delete(sFolder);
            }
        }

        [Fact]
        public void StringAndIntSettingsAreCreatedUnderTheirSection()
        {
            string sKey = GetKey();
            string sSection = "iConTests" + Guid.NewGuid().ToString("N");
            AppHelper helper = AppHelper.Instance;
            try
            {
                // No value exists yet under the new section, so the supplied default 7 must come
                // back.
                Assert.Equal(7, helper.GetRegistyInt(sSection, "Count", 7));
                helper.SetRegistyInt(sSection, "Count", 3);
                helper.SetRegistyString(sSection, "Name", "nico");
                Assert.Equal(3, helper.GetRegistyInt(sSection, "Count", 7));
                Assert.Equal("nico", helper.GetRegistyString(sSection, "Name"));
                // Reading straight from the registry, without going through AppHelper, shows that
                // the value is stored under Software\\company\\title\\section.
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(sKey + "\\" + sSection))
                    Assert.Equal("nico", rk.GetValue("Name"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(sKey + "\\" + sSection, false);
            }
        }

        static string GetKey()
        {
            Assembly asm = typeof(AppHelper).Assembly;
            return "Software\\" + ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyCompanyAttribute))).Company
                + "\\" + ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyTitleAttribute))).Title;
        }
    }
}
