/*
 * Tests the configuration-file model MEConfigurationFile and its view model ConfigurationFileVM
 * against real files in a temporary folder. xUnit builds a new instance of the class for each
 * test, so every test gets its own empty folder from the constructor, and Dispose removes it
 * afterwards. The tests cover a create, edit, save and reload round trip, and the range checks on
 * filter ids. They also check how keys and values are parsed on load, which keys a save writes,
 * validation on a single filter, dirty tracking of filters added later, and refusing to close
 * while unsaved.
 */
using System;
using System.IO;
using LorvaNo.Tools.DataLogger.ToolSuite.Model;
using LorvaNo.Tools.DataLogger.ToolSuite.View_Models;
using Xunit;

namespace LorvaNo.Tools.DataLogger.ToolSuite.Tests
{
    public class ConfigurationFileTests : IDisposable
    {
        /// <summary>
        /// GetRandomFileName only produces a name and creates nothing, so the constructor has to
        /// create the folder; the random name keeps test instances from sharing files.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ConfigurationFileTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            // A recursive delete is needed because the tests leave .mec files in the folder.
            Directory.Delete(_Folder, true);
        }

        private string PathOf(string name)
        {
            return Path.Combine(_Folder, name);
        }

        [Fact]
        public void CreatedFileIsEditedSavedAndReadBack()
        {
            string path = PathOf("logger.mec");
            // A newly created file starts dirty, with 250K, Standard logging and two filters, the
            // second of them Extended up to MAX_29BIT_ID; the display name carries a leading "*"
            // while unsaved.
            var vm = new ConfigurationFileVM();
            vm.CreateNewConfigFile(path);

            Assert.True(vm.IsDirty);
            Assert.Equal("*logger.mec", vm.DisplayName);
            Assert.Equal("250K", vm.SelectedBusSpeed);
            Assert.Equal("Standard", vm.SelectedLogType);
            Assert.Equal(2, vm.CANFilters.Count);
            Assert.Equal(MEConfigurationFile.E_CAN_MSG_TYPE.Extended, vm.CANFilters[1].MessageType);
            Assert.Equal(MEConfigurationFile.MAX_29BIT_ID, vm.CANFilters[1].EndingMessageID);

            vm.SelectedBusSpeed = "1M";
            vm.SelectedLogType = "Circular";
            vm.OutputDebugToCAN = true;
            vm.UseErrorPassiveDetection = true;
            vm.CANId = 0x123;
            vm.AutoFlush = true;
            vm.CANFilters[0].StartingMessageID = 0x100;
            // Removing one filter and adding another checks that changes to the collection itself,
            // and not only to filter values, reach the saved file.
            vm.CANFilters.RemoveAt(1);
            var added = new ConfigurationFileVM.CANFilter();
            added.MessageType = MEConfigurationFile.E_CAN_MSG_TYPE.Extended;
            added.StartingMessageID = 0x1000;
            added.EndingMessageID = 0x12345;
            vm.CANFilters.Add(added);

            // SaveCommand's predicate follows IsDirty, so it is enabled before the save and
            // disabled once the save clears the flag.
            Assert.True(vm.SaveCommand.CanExecute(null));
            vm.SaveCommand.Execute(null);

            Assert.False(vm.IsDirty);
            Assert.Equal("logger.mec", vm.DisplayName);
            Assert.False(vm.SaveCommand.CanExecute(null));

            var loaded = new ConfigurationFileVM();
            loaded.LoadConfigurationFile(path);

            Assert.False(loaded.IsDirty);
            Assert.Equal("logger.mec", loaded.DisplayName);
            Assert.Equal("1M", loaded.SelectedBusSpeed);
            Assert.Equal("Circular", loaded.SelectedLogType);
            Assert.True(loaded.OutputDebugToCAN);
            Assert.True(loaded.UseErrorPassiveDetection);
            Assert.Equal(0x123u, loaded.CANId);
            Assert.True(loaded.AutoFlush);
            Assert.Equal(2, loaded.CANFilters.Count);
            Assert.Equal(0x100u, loaded.CANFilters[0].StartingMessageID);
            // Only the start of the first filter was edited, so its end still holds the default
            // MAX_11BIT_ID after the reload.
            Assert.Equal(MEConfigurationFile.MAX_11BIT_ID, loaded.CANFilters[0].EndingMessageID);
            Assert.Equal(MEConfigurationFile.E_CAN_MSG_TYPE.Standard, loaded.CANFilters[0].MessageType);
            Assert.Equal(0x1000u, loaded.CANFilters[1].StartingMessageID);
            Assert.Equal(0x12345u, loaded.CANFilters[1].EndingMessageID);
            Assert.Equal(MEConfigurationFile.E_CAN_MSG_TYPE.Extended, loaded.CANFilters[1].MessageType);
        }

        /// <summary>
        /// Each case is either reversed (start 0x10 above end 0) or ends one past the type's limit:
        /// 0x800 is one above 0x7FF for 11-bit ids, and 0x20000000 is one above 0x1FFFFFFF for
        /// 29-bit ids.
        /// </summary>
        [Theory]
        [InlineData(0x10u, 0x0u, MEConfigurationFile.E_CAN_MSG_TYPE.Standard)]
        [InlineData(0x0u, 0x800u, MEConfigurationFile.E_CAN_MSG_TYPE.Standard)]
        [InlineData(0x10u, 0x0u, MEConfigurationFile.E_CAN_MSG_TYPE.Extended)]
        [InlineData(0x0u, 0x20000000u, MEConfigurationFile.E_CAN_MSG_TYPE.Extended)]
        public void AddFilterRejectsReversedOrOutOfRangeIds(uint start, uint end, MEConfigurationFile.E_CAN_MSG_TYPE type)
        {
            var file = MEConfigurationFile.Create(PathOf("a.mec"));

            Assert.Throws<ArgumentException>(() => file.AddFilter(start, end, type));
        }

        [Fact]
        public void AddFilterTakesExtendedIdsUpTo29BitsAndRefusesPastTheTable()
        {
            var file = MEConfigurationFile.Create(PathOf("a.mec"));

            // Create already holds two filters, so the loop starts at 2 and fills the table up to
            // MAX_FILTERS.
            for (int i = 2; i < MEConfigurationFile.MAX_FILTERS; ++i)
            {
                Assert.True(file.AddFilter(0x800, MEConfigurationFile.MAX_29BIT_ID, MEConfigurationFile.E_CAN_MSG_TYPE.Extended));
            }

            Assert.Equal(536870911u, MEConfigurationFile.MAX_29BIT_ID);
            // A full table makes AddFilter return false instead of throwing, and none of the
            // entries in Filters is left null.
            Assert.False(file.AddFilter(0, 1, MEConfigurationFile.E_CAN_MSG_TYPE.Standard));
            Assert.DoesNotContain(null, file.Filters);
        }

        [Fact]
        public void LoadOfAMissingFileGivesNull()
        {
            // A missing file is reported as null instead of an exception.
            Assert.Null(MEConfigurationFile.Load(PathOf("missing.mec")));
        }

        [Fact]
        public void LoadAcceptsEitherCaseAndRejectsOtherSpellings()
        {
            string path = PathOf("b.mec");
            // Keys and values are matched in any letter case ("busspeed", "FILTER", "125k", "s",
            // "c"), and the load still succeeds with the unknown key "Bogus".
            File.WriteAllLines(path, new[] { "busspeed=125k", "Filter=0x10,0x7ff,s", "FILTER=0x0,0x1fffffff,e", "LogType=c", "Bogus=1" });

            var file = MEConfigurationFile.Load(path);

            Assert.Equal(MEConfigurationFile.E_DATALOGGER_BUS_SPEED.BAUD_125K, file.BusSpeed);
            Assert.Equal(MEConfigurationFile.E_LogType.Circular, file.LogType);
            Assert.Equal(0x10u, file.Filters[0].StartingMessageID);
            Assert.Equal(2047u, file.Filters[0].EndingMessageID);
            Assert.Equal(MEConfigurationFile.E_CAN_MSG_TYPE.Standard, file.Filters[0].MessageType);
            Assert.Equal(MEConfigurationFile.E_CAN_MSG_TYPE.Extended, file.Filters[1].MessageType);

            // Spellings are checked exactly, so the extra suffix in "250Kb" and the message-type
            // letter "x" both raise ArgumentException.
            Assert.Throws<ArgumentException>(() => file.SetBusSpeed("250Kb"));
            File.WriteAllLines(path, new[] { "Filter=0x0,0x10,x" });
            Assert.Throws<ArgumentException>(() => MEConfigurationFile.Load(path));
        }

        [Fact]
        public void OptionalKeysAreWrittenOnlyWhenSet()
        {
            string path = PathOf("c.mec");
            var file = MEConfigurationFile.Create(path);
            file.UseErrorPassiveDetection = true;
            file.CANId = 0;

            MEConfigurationFile.Save(file);

            // The save writes keys in this order, with ids in lowercase hex after 0x and an
            // uppercase type letter. Neither UseErrorPassiveDetection nor CANId is written here,
            // even though both were set.
            Assert.Equal(new[] { "BusSpeed=250K", "Filter=0x0,0x7ff,S", "Filter=0x0,0x1fffffff,E", "LogType=S", "OutputDebugToCAN=F" },
                File.ReadAllLines(path));
            // With those keys absent, the reload gives false and 0xFE. In the round-trip test,
            // where OutputDebugToCAN is true, both values survive the reload.
            var loaded = MEConfigurationFile.Load(path);
            Assert.False(loaded.UseErrorPassiveDetection);
            Assert.Equal(0xFEu, loaded.CANId);
            Assert.False(loaded.AutoFlush);
        }

        [Fact]
        public void CANFilterChecksIdsAgainstItsMessageType()
        {
            var filter = new ConfigurationFileVM.CANFilter();

            // A new filter is Standard, so the end 0x800 is rejected with an exception and the old
            // value stays, leaving Error empty.
            Assert.Throws<ArgumentException>(() => filter.EndingMessageID = 0x800);
            Assert.Equal(MEConfigurationFile.MAX_11BIT_ID, filter.EndingMessageID);
            Assert.Equal(string.Empty, filter.Error);

            filter.MessageType = MEConfigurationFile.E_CAN_MSG_TYPE.Extended;
            filter.EndingMessageID = 0x800;
            // A start above the end throws nothing; the problem shows up only in Error.
            filter.StartingMessageID = 0x900;
            Assert.Contains("greater than or equal to the starting message id", filter.Error);

            // Switching back to Standard throws, yet the new type is kept, and Error then reports
            // that 0x900 and 0x800 are outside the 11-bit range.
            Assert.Throws<ArgumentException>(() => filter.MessageType = MEConfigurationFile.E_CAN_MSG_TYPE.Standard);
            Assert.Equal(MEConfigurationFile.E_CAN_MSG_TYPE.Standard, filter.MessageType);
            Assert.Contains("valid range for 11Bit ids", filter.Error);
        }

        [Fact]
        public void EditOfAFilterAddedAfterCreateMarksTheFileDirty()
        {
            string path = PathOf("e.mec");
            var vm = new ConfigurationFileVM();
            vm.CreateNewConfigFile(path);
            var added = new ConfigurationFileVM.CANFilter();
            vm.CANFilters.Add(added);
            vm.SaveCommand.Execute(null);

            // This filter was added after Create, so this check needs the view model to watch
            // filters that join the collection later; the saved line shows the default start 0 and
            // type S.
            added.EndingMessageID = 0x123;

            Assert.True(vm.IsDirty);
            Assert.True(vm.SaveCommand.CanExecute(null));
            vm.SaveCommand.Execute(null);
            Assert.Contains("Filter=0x0,0x123,S", File.ReadAllLines(path));
        }

        [Fact]
        public void CloseIsRefusedWhileDirty()
        {
            var vm = new ConfigurationFileVM();
            vm.CreateNewConfigFile(PathOf("d.mec"));
            bool closed = false;
            vm.RequestClose += (sender, e) => closed = true;

            // CloseCommand stays disabled while the file is dirty, and executing it once enabled
            // raises RequestClose.
            Assert.False(vm.CloseCommand.CanExecute(null));

            vm.SaveCommand.Execute(null);
            Assert.True(vm.CloseCommand.CanExecute(null));
            vm.CloseCommand.Execute(null);
            Assert.True(closed);
        }
    }
}
