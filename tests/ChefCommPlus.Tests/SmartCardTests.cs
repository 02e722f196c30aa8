/*
 * Exercises the smart-card path for the I5 revision against a card image file named by an
 * environment variable that SCardResourceManager reads. WithCard sets that variable around an
 * action and restores the earlier value afterwards, so each test points the reader at its own
 * scratch file, or at none. Tests write and read a full menu through OvenDataInterface, write and
 * read a raw byte image through SmartCardInterface, and check the messages for a missing file, a
 * blank card and no reader.
 */
using System;
using System.IO;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Device;
using ChefCommPlus.Memento;
using Subsembly.SmartCard.MCard;
using Subsembly.SmartCard.PcSc;
using Xunit;
using static ChefCommPlus.Tests.Fixtures;

namespace ChefCommPlus.Tests
{
    public class SmartCardTests
    {
        static readonly OvenRevision I5 = Revision("I5", "I5");

        /// <summary>
        /// Runs the action with the reader holding the given card file (null: no reader at all).
        /// </summary>
        static void WithCard(string cardFile, Action action)
        {
            // Restoring the saved value in finally keeps the setting from leaking into later tests
            // even when the action throws.
            string saved = Environment.GetEnvironmentVariable(SCardResourceManager.CardFileSetting);
            Environment.SetEnvironmentVariable(SCardResourceManager.CardFileSetting, cardFile);
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable(SCardResourceManager.CardFileSetting, saved);
            }
        }

        static OvenDataInterface Card()
        {
            return OvenDataInterfaceFactory.getOvenDataInterface(I5, OvenDataTransferMethod.getInstance(OvenDataTransferMethod.Method.SmartCard), false);
        }

        [Fact]
        public void MenuSurvivesWritingAndReadingACard()
        {
            MenuMemento menu = new MenuMemento();
            menu.CookTemp = Cook(I5, 400);
            RecipeMemento recipe = Item(Item(menu, "Pizza", "Large"), "Pepperon", "i").NewRecipe();
            recipe.CookTime = 125;
            Event(recipe, 100, "TOPAIR", 70, "WAVE", 30);
            string card = ScratchFile("card.bin");
            // The card file starts empty; after the export it must hold 32768 bytes.
            File.WriteAllBytes(card, new byte[0]);
            MenuMemento read = null;

            // Export and Import run inside one WithCard call so both use the same card file.
            WithCard(card, () =>
            {
                Card().Export(menu);
                read = Card().Import();
            });

            Assert.Equal(32768, new FileInfo(card).Length);
            Assert.Equal(400, read.CookTemp.Fahrenheit);
            Assert.Equal(new[] { "Pizza", "Large" }, read.Items[0].DisplayNames);
            ItemMemento item = read.Items[0].Items[0];
            Assert.Equal(new[] { "Pepperon", "i" }, item.DisplayNames);
            Assert.Equal(125, item.Recipe.CookTime);
            Assert.Equal(70, Power(item.Recipe.EventArray[0], "TOPAIR"));
            Assert.Equal(30, Power(item.Recipe.EventArray[0], "WAVE"));
            Assert.Null(read.Path);
        }

        [Fact]
        public void KnownSizeCardReadsBackWhatWasWritten()
        {
            // Over two 8 KB blocks and not a multiple of them, so the last block is short.
            byte[] image = new byte[20000];
            // Seed 5 gives the same bytes on every run.
            new Random(5).NextBytes(image);
            string card = ScratchFile("card.bin");
            File.WriteAllBytes(card, new byte[0]);
            byte[] read = null;

            WithCard(card, () =>
            {
                // Write and Read use separate SmartCardInterface objects sized to the image, so
                // the data must come back from the file, which is compared too.
                new SmartCardInterface(image.Length, MCardType.MCardSmartCard4K).Write(image);
                read = new SmartCardInterface(image.Length, MCardType.MCardSmartCard4K).Read();
            });

            Assert.Equal(image, read);
            Assert.Equal(image, File.ReadAllBytes(card));
        }

        [Theory]
        [InlineData("missing", "Card not detected.  Please verify the card is properly inserted.")]
        [InlineData("blank", "Unable to read data from card.  Please verify the card is not inserted upside down.")]
        [InlineData(null, "Unexpected data transfer error.  See log for details.")]
        public void UnreadableCardsAreReported(string card, string message)
        {
            // missing never gets a file, blank gets a two-byte file of 0xFF, and null clears the
            // setting so there is no reader.
            string cardFile = card == null ? null : ScratchFile(card + ".bin");
            if (card == "blank")
                File.WriteAllBytes(cardFile, new byte[] { 0xFF, 0xFF });
            Exception error = null;

            // The thrown exception is captured inside WithCard and checked after the setting has
            // been restored.
            WithCard(cardFile, () => error = Assert.Throws<Exception>(() => Card().Import()));

            Assert.Equal(message, error.Message);
        }
    }
}
