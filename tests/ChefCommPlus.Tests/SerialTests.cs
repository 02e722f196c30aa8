/*
 * Exports a menu over RS-232 to the SerialOven process and imports it back, per revision. The
 * constructor starts that process with dotnet from the test output folder and takes the first line
 * it prints as the port name; Serial builds an RS-232 OvenDataInterface bound to that port, and
 * Dispose closes the process's input and waits up to 5 s before killing it. RoundTrip writes a
 * two-group menu and checks the read menu slot by slot, including zeroed events after the last
 * written one and an unwritten third group. Other tests freeze the process to get a timeout and
 * check refusal messages.
 */
using System;
using System.Diagnostics;
using System.IO;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Device;
using ChefCommPlus.Measures;
using ChefCommPlus.Memento;
using Xunit;
using static ChefCommPlus.Tests.Fixtures;

namespace ChefCommPlus.Tests
{
    /// <summary>
    /// RS-232 transfers against the SerialOven stand-in, which each test starts and stops.
    /// </summary>
    public class SerialTests : IDisposable
    {
        /// <summary>
        /// One process per test, since xUnit builds a new class instance for each test and disposes
        /// it afterwards.
        /// </summary>
        private readonly Process _oven;
        private readonly string _port;

        public SerialTests()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "SerialOven.dll");
            start.WorkingDirectory = AppContext.BaseDirectory;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            _oven = Process.Start(start);
            // Blocks until the process prints its first line; that line is the serial port name
            // every Serial call uses.
            _port = _oven.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // Standard input is closed first, then up to 5000 ms are allowed for exit before the
            // process is killed.
            _oven.StandardInput.Close();
            if (!_oven.WaitForExit(5000))
                _oven.Kill();
            _oven.Dispose();
        }

        private OvenDataInterface Serial(OvenRevision revision)
        {
            // The cast is needed to set PortName, which the general transfer method does not
            // expose here.
            RS232DataTransfer method = (RS232DataTransfer)OvenDataTransferMethod.getInstance(OvenDataTransferMethod.Method.RS232);
            method.PortName = _port;
            return OvenDataInterfaceFactory.getOvenDataInterface(revision, method, false);
        }

        /// <summary>
        /// Item 2 holds two groups; the second has fewer events than the first.
        /// </summary>
        private static MenuMemento Menu(OvenRevision revision, bool ir)
        {
            MenuMemento menu = new MenuMemento();
            menu.CookTemp = Cook(revision, 475);
            // Without ir, the idle IR temperature and every recipe's IR entry stay unset, and
            // RoundTrip then expects them back as null.
            if (ir)
                menu.IRIdleTemp = IR(revision, 650);
            RecipeMemento pep = Item(Item(menu, "Pizza"), "Pep").NewRecipe();
            ItemMemento subs = Item(menu, "Subs", "Hot");
            pep.CookTime = 90;
            Event(pep, 100, "AIR", 100, "WAVE", 0);
            // Steak/Cheese gets two events and Tuna one, so each recipe has a different number of
            // empty event slots after its last event.
            RecipeMemento first = Item(subs, "Steak", "Cheese").NewRecipe(), second = Item(subs, "Tuna").NewRecipe();
            first.CookTime = 125;
            Event(first, 30, "AIR", 40, "WAVE", 60);
            Event(first, 70, "AIR", 90, "WAVE", 10);
            second.CookTime = 61;
            Event(second, 100, "AIR", 20, "WAVE", 80);
            if (ir)
            {
                pep.IRCookTemperatureEntry = IR(revision, 700);
                first.IRCookTemperatureEntry = IR(revision, 900);
                second.IRCookTemperatureEntry = IR(revision, 450);
            }
            return menu;
        }

        private static void AssertEvent(EventMemento evt, int percentTime, int air, int wave)
        {
            Assert.Equal(percentTime, evt.PercentTime);
            Assert.Equal(air, Power(evt, "AIR"));
            Assert.Equal(wave, Power(evt, "WAVE"));
        }

        private void RoundTrip(OvenRevision revision, bool ir)
        {
            Serial(revision).Export(Menu(revision, ir));
            MenuMemento read = Serial(revision).Import();

            // The read menu has NumItemsByMenuLevel[0] groups, as many as the revision's top level
            // holds, even though only two were written.
            int[] slots = revision.NumItemsByMenuLevel;
            Assert.Equal(slots[0], read.Items.Count);
            Assert.Equal(475, read.CookTemp.Fahrenheit);
            Assert.Equal(new[] { "Pizza" }, read.Items[0].DisplayNames);
            Assert.Equal(new[] { "Subs", "Hot" }, read.Items[1].DisplayNames);
            ItemMemento pad = read.Items[0].Items[0], first = read.Items[1].Items[0], second = read.Items[1].Items[1];
            Assert.Equal(new[] { "Pep" }, pad.DisplayNames);
            Assert.Equal(new[] { "Steak", "Cheese" }, first.DisplayNames);
            Assert.Equal(new[] { "Tuna" }, second.DisplayNames);
            Assert.Equal(90, pad.Recipe.CookTime);
            Assert.Equal(125, first.Recipe.CookTime);
            Assert.Equal(61, second.Recipe.CookTime);
            AssertEvent(pad.Recipe.EventArray[0], 100, 100, 0);
            AssertEvent(first.Recipe.EventArray[0], 30, 40, 60);
            AssertEvent(first.Recipe.EventArray[1], 70, 90, 10);
            // The slot after the last written event must read back as all zeros.
            AssertEvent(first.Recipe.EventArray[2], 0, 0, 0);
            AssertEvent(second.Recipe.EventArray[0], 100, 20, 80);
            AssertEvent(second.Recipe.EventArray[1], 0, 0, 0);
            // The third top-level slot was never written and reads back as an item with one empty
            // name.
            Assert.Equal(new[] { "" }, read.Items[2].Items[0].DisplayNames);
            if (ir)
            {
                Assert.Equal(650, read.IRIdleTemp.Fahrenheit);
                Assert.Equal(700, pad.Recipe.IRCookTemperatureEntry.Fahrenheit);
                Assert.Equal(900, first.Recipe.IRCookTemperatureEntry.Fahrenheit);
                Assert.Equal(450, second.Recipe.IRCookTemperatureEntry.Fahrenheit);
            }
            else
            {
                Assert.Null(read.IRIdleTemp);
                Assert.Null(first.Recipe.IRCookTemperatureEntry);
            }
        }

        [Fact]
        public void NgcMenuSurvivesSerialExportAndImport()
        {
            RoundTrip(Revision("NGC", "NGC"), true);
        }

        [Fact]
        public void C3MenuSurvivesSerialExportAndImportWithoutIR()
        {
            RoundTrip(Revision("C3", "C3"), false);
        }

        [Fact]
        public void SilentPortTimesOut()
        {
            // SIGSTOP freezes the process so it stays alive but sends nothing, which makes Import
            // wait until its timeout.
            Process.Start("kill", "-STOP " + _oven.Id).WaitForExit();
            try
            {
                // The timeout must surface as a TimeoutException with the 2-second message.
                Exception e = Assert.Throws<TimeoutException>(() => Serial(Revision("NGC", "NGC")).Import());
                Assert.Equal("Oven didn't respond within 2 sec", e.Message);
            }
            finally
            {
                // SIGCONT in finally resumes the process even if the assertions fail, so Dispose
                // can end it.
                Process.Start("kill", "-CONT " + _oven.Id).WaitForExit();
            }
        }

        [Fact]
        public void UnsupportedOvensAreRefused()
        {
            // SBK is refused as soon as the interface is built.
            Exception sbk = Assert.Throws<Exception>(() => Serial(Revision("NGC", "SBK")));
            Assert.Equal("The NGC SBK Oven does not support serial (RS-232) data transfer.", sbk.Message);
            // C3-128 builds an interface, but Export and Import both fail with the same message.
            OvenDataInterface c3128 = Serial(Revision("C3", "C3-128"));
            Exception export = Assert.Throws<Exception>(() => c3128.Export(new MenuMemento()));
            Exception import = Assert.Throws<Exception>(() => c3128.Import());
            Assert.Equal("RS232 interface not supported for the C3-128 oven.", export.Message);
            Assert.Equal(export.Message, import.Message);
            // I5 is refused at build time too, with the model name in lower case.
            Exception i5 = Assert.Throws<Exception>(() => Serial(Revision("I5", "I5")));
            Assert.Equal("Oven model i5 does not support serial (RS-232) data transfer.", i5.Message);
        }
    }
}
