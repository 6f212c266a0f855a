/*
 * Covers the Core helpers and ClientUpdater size formatting. This includes saving the loader
 * config and reading it back, translating text from a language file with a fallback, appending to
 * the log, and formatting byte counts. These tests use fixed files in the application folder, not
 * temporary ones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CLCore;
using CLCore.Models;
using CLCore.Updater;
using Xunit;

namespace CLCore.Tests
{
    public class CoreTests
    {
        [Fact]
        public void SavedConfigLoadsBackWithTheClonedServer()
        {
            // Removing any earlier config makes the load start from scratch, which is why the
            // server list is empty.
            File.Delete(Path.Combine(AppContext.BaseDirectory, "LoaderConfig.json"));
            var config = Core.LoadLoaderConfig();
            Assert.Empty(config.Servers);

            config.Servers.Add(new ServerConfiguration
            {
                ServerName = "Realm copy",
                LoginHost = "localhost",
                LoginPort = 9000,
                GamePort = 9001,
                UseDirectX9 = true,
                Group = new ServerDatGroup { GroupName = "Main", Servers = new List<ServerConfiguration>() }
            });
            Core.SaveLoaderConfig(config);

            // Single also proves the save wrote exactly one server.
            var loaded = Core.LoadLoaderConfig().Servers.Single();
            Assert.Equal("Realm copy", loaded.ServerName);
            Assert.Equal("localhost", loaded.LoginHost);
            Assert.Equal(9000u, loaded.LoginPort);
            Assert.Equal(9001u, loaded.GamePort);
            Assert.True(loaded.UseDirectX9);
            Assert.Equal("Main", loaded.Group.GroupName);
        }

        [Fact]
        public void TranslateTextReadsTheLanguageFileAndFallsBack()
        {
            var dir = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Languages"));
            // The file is named after the current UI language's two-letter code, so this test
            // works under any culture.
            File.WriteAllText(Path.Combine(dir.FullName, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName + ".json"),
                "{ \"cloneBtnClone\": \"Clone\" }");

            // The key is present, so its translation wins over the fallback.
            Assert.Equal("Clone", Core.TranslateText("cloneBtnClone", "Clonar"));
            // This key is absent from the file, so the fallback text comes back unchanged.
            Assert.Equal("Cancelar", Core.TranslateText("btnClose", "Cancelar"));
        }

        [Fact]
        public void LogWritterAppendsToLogFile()
        {
            var line = "[Clone] " + Guid.NewGuid();
            Core.LogWritter.Write(line);

            // Contains is used because the log may already hold lines from earlier runs.
            Assert.Contains(line, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Log.txt")));
        }

        [Fact]
        public void FormatSizeStepsByThousandTwentyFour()
        {
            Assert.Equal("512 B", ClientUpdater.FormatSize(512));
            // 1536 / 1024 = 1.5, shown with one decimal.
            Assert.Equal("1.5 KB", ClientUpdater.FormatSize(1536));
            // 5242880 / 1024 / 1024 = 5 exactly, so no decimal is shown.
            Assert.Equal("5 MB", ClientUpdater.FormatSize(5242880));
        }
    }
}
