/*
 * Checks that a menu written through the factory's file-based transfer methods reads back intact,
 * and that the code rejects wrong names, sizes, existing or missing files and unsupported oven and
 * method pairs. Each test builds an interface with the local Factory, which sets the file and
 * overwrite settings on whatever method object getInstance returns and then hands it to
 * OvenDataInterfaceFactory. A test then calls Export or Import on that interface. Files come from
 * Fixtures.ScratchFile, so every path sits in its own new folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Device;
using ChefCommPlus.Memento;
using Xunit;
using static ChefCommPlus.Tests.Fixtures;
using Method = ChefCommPlus.Device.OvenDataTransferMethod.Method;

namespace ChefCommPlus.Tests
{
    public class FileTransferTests
    {
        /// <summary>
        /// Most tests here use this revision, and Menu picks its cook temperatures from its table.
        /// </summary>
        static readonly OvenRevision I5Multi = Revision("I5", "Pre4ButtonI5");

        /// <summary>
        /// The factory's interface for a file transfer; a mapped drive writes every file, reads the first.
        /// </summary>
        static OvenDataInterface Factory(OvenRevision revision, Method kind, bool overwrite, params string[] files)
        {
            // Only the first file becomes FileSpecification; for a mapped drive the whole list
            // also goes to FileSpecifications.
            FileInfo spec = new FileInfo(files[0]);
            OvenDataTransferMethod method = OvenDataTransferMethod.getInstance(kind);
            // Only the branch matching the method's runtime type runs; a method of any other type,
            // such as RS232, gets no file at all.
            if (method is OpenSaveFileTransfer save)
                (save.FileSpecification, save.OverwriteIfExists) = (spec, overwrite);
            if (method is OvenConnectTransfer connect)
                (connect.FileSpecification, connect.OverwriteIfExists) = (spec, overwrite);
            if (method is MappedDriveDataTransfer drive)
                (drive.FileSpecification, drive.OverwriteIfExists, drive.FileSpecifications) =
                    (spec, overwrite, new List<FileInfo>(Array.ConvertAll(files, f => new FileInfo(f))));
            // The third argument is the flag Fixtures.Export passes as ovenConnect; it stays false
            // here even for Method.OvenConnect.
            return OvenDataInterfaceFactory.getOvenDataInterface(revision, method, false);
        }

        /// <summary>
        /// One group holding one recipe item with a single full-length event, plus two cook
        /// temperatures; the test expects the first of these, 450 F, back as CookTemps[0].
        /// </summary>
        static MenuMemento Menu()
        {
            MenuMemento menu = new MenuMemento();
            menu.CookTemp = Cook(I5Multi, 450);
            menu.NewCookTemp(Cook(I5Multi, 350));
            RecipeMemento recipe = Item(Item(menu, "Pizza", "Large"), "Pepperon", "i").NewRecipe();
            recipe.CookTime = 95;
            Event(recipe, 100, "TOPAIR", 80, "WAVE", 50);
            return menu;
        }

        [Theory]
        [InlineData(Method.OpenSave, "I5", "Pre4ButtonI5")]
        [InlineData(Method.OvenConnect, "I5", "Pre4ButtonI5")]
        [InlineData(Method.MappedDrive, "I5", "Pre4ButtonI5")]
        [InlineData(Method.OvenConnect, "SOTA", "SOTA")]
        [InlineData(Method.MappedDrive, "SOTA", "SOTA")]
        public void MenuSurvivesEachFileTransfer(Method kind, string model, string revisionID)
        {
            OvenRevision revision = Revision(model, revisionID);
            string file = ScratchFile("menu.bin");
            // ScratchFile makes a new folder on each call, so file and copy share the name
            // menu.bin but not the path.
            string copy = ScratchFile("menu.bin");
            // With a mapped drive both paths are written; the other methods use only the first.
            Factory(revision, kind, true, file, copy).Export(Menu());

            // The reading interface is given only the first file.
            MenuMemento read = Factory(revision, kind, true, file).Import();

            // Import records the folder of the file it read, not the file itself.
            Assert.Equal(Path.GetDirectoryName(file), read.Path);
            Assert.Equal(450, read.CookTemps[0].Fahrenheit);
            // The SOTA image keeps no group names; its decoder calls each group "GROUP".
            Assert.Equal(model == "SOTA" ? new[] { "GROUP" } : new[] { "Pizza", "Large" }, read.Items[0].DisplayNames);
            ItemMemento item = read.Items[0].Items[0];
            Assert.Equal(new[] { "Pepperon", "i" }, item.DisplayNames);
            Assert.Equal(95, item.Recipe.CookTime);
            Assert.Equal(80, Power(item.Recipe.EventArray[0], "TOPAIR"));
            // The flag passed by Factory is false, so every method here writes the bare 16384-byte
            // image, OvenConnect included.
            Assert.Equal(16384, new FileInfo(file).Length);
            // Only the mapped drive got a second path, so only it can be checked for
            // byte-identical copies.
            if (kind == Method.MappedDrive)
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(copy));
        }

        [Theory]
        [InlineData(Method.OvenConnect, "I5", "Pre4ButtonI5")]
        [InlineData(Method.MappedDrive, "NGC", "NGC")]
        public void ShortNameTransportsRejectLongBaseNames(Method kind, string model, string revision)
        {
            // Through OpenSave the same transport takes long names; eight characters always pass.
            Factory(Revision(model, revision), Method.OpenSave, true, ScratchFile("longmenuname.bin"));
            // "menuname" is eight characters and passes; "menuname9" is nine and fails. Both calls
            // use I5Multi whatever the test row's revision is.
            Factory(I5Multi, kind, true, ScratchFile("menuname.bin"));
            // Only the Factory call is wrapped, so the name is rejected while the interface is
            // built, before any Export.
            Exception error = Assert.Throws<Exception>(() => Factory(I5Multi, kind, true, ScratchFile("menuname9.bin")));
            Assert.Equal("Filename must be 8 characters or less.", error.Message);
        }

        [Theory]
        [InlineData(Method.OvenConnect)]
        [InlineData(Method.MappedDrive)]
        public void ImportChecksTheImageSize(Method kind)
        {
            string file = ScratchFile("menu.bin");
            Factory(I5Multi, kind, true, file).Export(Menu());
            byte[] image = File.ReadAllBytes(file);
            // 20000 is neither 16384 nor a multiple of it, so it fails the size check.
            File.WriteAllBytes(file, new byte[20000]);

            Exception error = Assert.Throws<Exception>(() => Factory(I5Multi, kind, true, file).Import());
            Assert.Equal("Expected 16384 bytes for this oven.  Input file contains 20000 bytes.", error.Message);

            // A multiple of the size (two images) is accepted.
            File.WriteAllBytes(file, [.. image, .. image]);
            // The 32768-byte file holds two identical images, so the 95 comes back whichever copy
            // is decoded.
            Assert.Equal(95, Factory(I5Multi, kind, true, file).Import().Items[0].Items[0].Recipe.CookTime);
        }

        [Fact]
        public void ExistingAndMissingFilesAreReported()
        {
            string file = ScratchFile("menu.bin");
            // A one-byte file is enough to make the path exist.
            File.WriteAllBytes(file, new byte[] { 1 });
            Exception exists = Assert.Throws<Exception>(() => Factory(I5Multi, Method.OpenSave, false, file).Export(Menu()));
            Assert.Equal("Specified file " + file + " already exists.", exists.Message);
            // The refused Export leaves the existing file at its original one byte.
            Assert.Equal(1, new FileInfo(file).Length);

            string missing = ScratchFile("none.bin");
            Exception absent = Assert.Throws<Exception>(() => Factory(I5Multi, Method.OpenSave, true, missing).Import());
            Assert.Equal("Error reading file " + missing + ".", absent.Message);
        }

        [Theory]
        [InlineData(Method.RS232, "I5", "I5", "Oven model i5 does not support serial (RS-232) data transfer.")]
        [InlineData(Method.RS232, "NGC", "SBK", "The NGC SBK Oven does not support serial (RS-232) data transfer.")]
        [InlineData(Method.OpenSave, "C3", "C3", "Data transfer of model not supported:C3")]
        public void UnsupportedTransfersAreRejected(Method kind, string model, string revision, string message)
        {
            // Everything inside Factory sits in the lambda, so the row passes whether getInstance
            // or the factory throws.
            Exception error = Assert.Throws<Exception>(() => Factory(Revision(model, revision), kind, true, ScratchFile("menu.bin")));
            Assert.Equal(message, error.Message);
        }
    }
}
