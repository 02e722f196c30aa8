/*
 * Tests MasterCookbookGenerator end to end. A tab-separated sheet with a header line and 24-field
 * rows is written to a scratch file and turned into a cookbook XML file. When the rows are good,
 * the file is parsed back with CookbookParserFull and compared field by field. When rows are bad,
 * the test checks for a thrown exception, an untouched output file and one line per bad row in an
 * .err file beside the input.
 */
using System;
using System.IO;
using System.Linq;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Device;
using SkiaSharp;
using Xunit;
using static ChefCommPlus.Tests.Fixtures;

namespace ChefCommPlus.Tests
{
    public class CookbookTests
    {
        /// <summary>
        /// A sheet row. Field 3 and the text fields 12-21 hold "name-index" so that a swapped
        /// field shows.
        /// </summary>
        static string Row(string model = "I5", string name = "A", string time = "2:30", string events = "1,100,0,0,0",
            string temp = "400", string ir = "", string course = "Entree", string dish = "Pizza", string image = "", string keywords = "k")
        {
            // Every field starts as name-index, so with name Pizza field 3 is Pizza-3; only the
            // named fields are overwritten, and the rest keep that pattern for the detail-field
            // check.
            string[] f = Enumerable.Range(0, 24).Select(i => name + "-" + i).ToArray();
            f[0] = model; f[1] = name; f[2] = time; f[4] = events; f[6] = temp; f[8] = ir;
            f[10] = course; f[11] = dish; f[22] = image; f[23] = keywords;
            return string.Join("\t", f);
        }

        static MasterCookbookGenerator Generator(params string[] rows)
        {
            string input = ScratchFile("recipes.txt");
            File.WriteAllLines(input, new[] { "header" }.Concat(rows));
            return new MasterCookbookGenerator {
                InputFile = new FileInfo(input), OutputFile = new FileInfo(Path.ChangeExtension(input, ".xml")),
                VersionNumber = 2.5m, ReleaseDate = new DateTime(2026, 3, 1) };
        }

        /// <summary>
        /// Flattens the events to one string such as 60:BOTTOMAIR=90,TOPAIR=80,WAVE=70, with the
        /// modes sorted so their stored order has no effect.
        /// </summary>
        static string Events(RecipeDetail d)
        {
            return string.Join("|", d.Events.Select(e => e.PercentTime + ":" +
                string.Join(",", e.CookModes.Select(m => m.CookMode.ID + "=" + m.PercentPower).OrderBy(s => s))));
        }

        [Fact]
        public void SheetBecomesCookbookThatParsesBackToTheSameRecipes()
        {
            // A 2 by 3 red PNG, so the decoded picture's size and a corner pixel can be checked as
            // well as its exact bytes.
            string png = ScratchFile("pizza.png");
            using (SKBitmap bitmap = new SKBitmap(2, 3))
            using (FileStream s = File.Create(png))
            {
                bitmap.Erase(SKColors.Red);
                bitmap.Encode(s, SKEncodedImageFormat.Png, 100);
            }
            // Events out of order, the Tornado alias and a blank IR temperature are all accepted.
            MasterCookbookGenerator generator = Generator(
                Row("I5", "Pizza", "2:30", "2,40,10,20,30|1,60,70,80,90", "475", "", "Entree", "Pizza", png, "pizza,hot"),
                Row("tornado", "Wings", "1:05", "1,100,50,60,99", "500", "650", "Appetizer", "Chicken"),
                Row("HHC", "Scone", "0:45", "1,100,0,30,40", "450", "0", "Breakfast", "Pastry", "", "baked"));

            generator.generateCookbook();

            string xml = generator.OutputFile.FullName;
            CookbookParserFull parser = new CookbookParserFull(new CookbookProvider(xml, RecipeSourceType.MasterRecipe, false));
            using (FileStream fs = File.OpenRead(xml)) parser.Parse(fs);
            Cookbook book = parser.Cookbook;
            RecipeHeader[] r = book.Recipes.Select(p => p.Header).ToArray();
            Assert.Equal("2.5", book.Version);
            Assert.Equal(new DateTime(2026, 3, 1), book.ReleaseDate);
            Assert.Equal(new[] { "Pizza", "Wings", "Scone" }, r.Select(h => h.Name));
            Assert.Equal(new[] { "I5", "NGC", "HHC" }, r.Select(h => h.OvenModel.OvenModelID));
            Assert.Equal(new[] { "Entree/Pizza", "Appetizer/Chicken", "Breakfast/Pastry" }, r.Select(h => h.CourseType + "/" + h.DishType));
            Assert.Equal(new[] { "00:02:30", "00:01:05", "00:00:45" }, r.Select(h => h.Detail.CookTime.ToString()));
            // A blank and a 0 IR temperature both read back as 0, while 650 keeps its value.
            Assert.Equal(new[] { "475/0", "500/650", "450/0" },
                r.Select(h => h.Detail.CookTemperature.Fahrenheit + "/" + h.Detail.IRCookTemperature.Fahrenheit));
            // Powers: WAVE from column 2, AIR and TOPAIR from column 3, BOTTOMAIR from column 4.
            Assert.Equal(new[] {
                "60:BOTTOMAIR=90,TOPAIR=80,WAVE=70|40:BOTTOMAIR=30,TOPAIR=20,WAVE=10",
                "100:AIR=60,WAVE=50",
                "100:BOTTOMAIR=40,TOPAIR=30" }, r.Select(h => Events(h.Detail)));
            // The Wings row passes no keywords and gets the Row default k.
            Assert.Equal(new[] { "pizza,hot", "k", "baked" }, r.Select(h => string.Join(",", h.Keywords.Select(k => k.Text))));
            foreach (RecipeHeader h in r)
            {
                RecipeDetail d = h.Detail;
                // Fields 3 and 12 to 21 must land in these detail properties in this order, each
                // holding its own name-index text, so any shifted or swapped column fails here.
                Assert.Equal(new[] { 3, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21 }.Select(i => h.Name + "-" + i),
                    new[] { d.Description, d.Vessel, d.RecipeFoodSource, d.FoodManufacturer, d.FoodProductCode,
                        d.Weight, d.Quantity, d.StartingState, d.RecipePrep, d.RecipeProcess, d.Comments });
            }
            // The image is kept as the file's exact bytes in Base64; Wings has no image path and
            // gets null.
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(png)), r[0].Detail.Base64Image);
            Assert.Equal("2x3 " + SKColors.Red, r[0].Detail.Picture.Width + "x" + r[0].Detail.Picture.Height + " " + r[0].Detail.Picture.GetPixel(1, 2));
            Assert.Null(r[1].Detail.Base64Image);
        }

        [Fact]
        public void BadRowsAreReportedByLineAndNoCookbookIsWritten()
        {
            // A file with a .png name but text content, which makes the image step fail.
            string notImage = ScratchFile("not.png");
            File.WriteAllText(notImage, "not a picture");
            (string Row, string Reason)[] bad = {
                ("I5\tShort", "Unexpected line length of 2.  Expecting 24."),
                (Row(time: "230"), "Invalid cook time value of '230'.  Expecting 00:00 format."),
                (Row(time: "2:3x"), "Invalid cook time value of '2:3x'.  Expecting 00:00 format.  Invalid integer values."),
                (Row(temp: "hot"), "Invalid cook temp of 'hot'.  Expecting integer value."),
                (Row("NGC", ir: "warm"), "Invalid IR cook temp of 'warm'.  Expecting integer value."),
                (Row(course: ""), "Invalid course type value of ''."),
                (Row(course: "Brunch"), "Invalid course type value of 'Brunch'."),
                (Row(dish: ""), "Invalid dish type value of ''."),
                (Row(dish: "Soup"), "Invalid dish type value of 'Soup'."),
                (Row(events: "2,100,0,0,0"), "Event data contains invalid event number."),
                (Row(events: "1,100,0"), "Event data invalid.  Expecting at least 5 integer values per event."),
                (Row(events: "1,x,0,0,0"), "Event data invalid.  Non-integer percent time value of 'x'."),
                (Row(events: "1,100,0,y,0"), "Event data invalid.  Non-integer TOPAIR power of 'y'."),
                (Row(events: "1,60,0,0,0|2,30,0,0,0"), "Event data invalid.  Time percentages total 90.  Expecting 100%."),
                (Row(image: notImage), "Error processing image at '" + notImage + "'.  The data is not an image that can be read."),
            };
            MasterCookbookGenerator generator = Generator(
                new[] { Row(name: "Good") }.Concat(bad.Select(b => b.Row)).ToArray());
            string xml = generator.OutputFile.FullName;
            // An earlier output file that must survive, showing that a failed run writes no
            // cookbook.
            File.WriteAllText(xml, "<earlier/>");

            // Assert.Throws needs the exact type, so a subclass of Exception would fail this.
            Exception ex = Assert.Throws<Exception>(() => generator.generateCookbook());

            // Errors go to the input path plus .err, and the exception message names that file.
            string errFile = generator.InputFile.FullName + ".err";
            Assert.Contains(errFile, ex.Message);
            Assert.Equal("<earlier/>", File.ReadAllText(xml));
            Assert.False(File.Exists(xml + ".err"));
            // The good row on line 2 is not reported; each bad row is, once, from line 3 on.
            Assert.Equal(bad.Select((b, i) => "Parse error on line " + (i + 3) + ": " + b.Reason),
                File.ReadAllLines(errFile).Where(l => l.StartsWith("Parse error")));
        }
    }
}
