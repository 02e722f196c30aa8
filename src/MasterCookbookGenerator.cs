/*
 * Turns a tab-delimited recipe text file into a cookbook XML file and then checks that file.
 * generateCookbook builds a Cookbook and reads the input through parseInputFile, which passes each
 * data row to parseRecipe and then on to parseRecipeEvents. Failures are collected as text in the
 * shared _messages buffer rather than stopping the run. If any message exists after parsing, the
 * messages go to the input path plus ".err", an exception is thrown, and no XML is written.
 * Otherwise CookbookWriter writes the XML, which is read back through CookbookParserFull, and any
 * failure there goes to the output path plus ".err".
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Measures;

namespace ChefCommPlus.Device
{
    /// <summary>
    /// Generates a CookbookProvider XML file from a tab-delimited file.
    /// </summary>
    public class MasterCookbookGenerator {

        /// <summary>
        /// The output file is written by CookbookWriter once every row has parsed, and is re-read
        /// afterwards to check that it parses.
        /// </summary>
        private FileInfo _inputFile;
        private FileInfo _outputFile;
        private decimal _version;
        private DateTime _releaseDate;

        /// <summary>
        /// Collects every parse and validation message, one per line; Errors is true whenever it
        /// holds any text, and it is cleared only at the start of generateCookbook.
        /// </summary>
        private StringBuilder _messages = new StringBuilder();

        /// <summary>
        /// Tab splits a row into fields, comma splits keywords and event values, pipe splits
        /// events, and colon splits the mm:ss cook time.
        /// </summary>
        private char[] _tabDelimiter   = new char[] { '\t' };
        private char[] _commaDelimiter = new char[] { ',' };
        private char[] _pipeDelimiter  = new char[] { '|' };
        private char[] _colonDelimiter = new char[] { ':' };

        /// <summary>
        /// Constructor
        /// </summary>
        public MasterCookbookGenerator() {
        }

        /// <summary>
        /// The tab-delimited file with recipes
        /// </summary>
        public FileInfo InputFile {
            get { return _inputFile; }
            set { _inputFile = value; }
        }

        /// <summary>
        /// The XML file with recipes
        /// </summary>
        public FileInfo OutputFile {
            get { return _outputFile; }
            set { _outputFile = value; }
        }

        /// <summary>
        /// The version of the recipe file
        /// </summary>
        public decimal VersionNumber {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Date the recipe file was officially released
        /// </summary>
        public DateTime ReleaseDate {
            get { return _releaseDate; }
            set { _releaseDate = value; }
        }

        /// <summary>
        /// Any error messages.
        /// </summary>
        public String Messages {
            // Returns the collected messages as one string, each ending in CR LF; it is empty when
            // the last run recorded nothing.
            get { return _messages.ToString(); }
        }

        /// <summary>
        /// generateCookbook tests this twice: once after parsing the rows and once after reading
        /// back the written XML.
        /// </summary>
        public Boolean Errors {
            get { return _messages.Length > 0; }
        }

        /// <summary>
        /// Generates an XML file from a tab-delimited text file.
        /// </summary>
        public void generateCookbook() {
            // InputFile and OutputFile must be set before this call, since both are dereferenced;
            // this provider is also handed to the parser that re-reads the written file.
            CookbookProvider cookbookProvider = new CookbookProvider(_outputFile.FullName, RecipeSourceType.MasterRecipe, true);
            Cookbook cookbook = new Cookbook(cookbookProvider, Convert.ToString(_version), _releaseDate);

            // Cleared here so that messages left from an earlier call on the same object cannot
            // make this run fail.
            _messages = new StringBuilder();
            parseInputFile(cookbook);

            // Any row error stops the run before the XML is written; the messages replace any
            // existing '<input path>.err' file, and the thrown exception names that file.
            if (Errors) {
                FileInfo errFile = new FileInfo(_inputFile.FullName + ".err");
                writeErrorFile("The following errors were found in the input file " + _inputFile.FullName + ":", _messages.ToString(), errFile);
                throw new Exception("Data errors were found in the input file.\r\nSee '" + errFile.FullName + "' for details.");

            }

            // Reached only when every row parsed without recording a message.
            CookbookWriter.WriteCookbook(cookbook, _outputFile.FullName);

            // Validate cookbook XML file.
            using (FileStream fs = new FileStream(_outputFile.FullName, FileMode.Open, FileAccess.Read)) {
                // Parsing the file just written confirms it can be read back; an exception is
                // recorded rather than rethrown, so that it reaches the error file below.
                try {
                    CookbookParser<Cookbook, RecipePair, RecipeEvent> parser = new CookbookParserFull(cookbookProvider);
                    parser.Parse(fs);
                }
                catch (Exception ex) {
                    addValidationError(ex.Message);
                }
            }


            // Here _messages can only hold messages from the read-back, because any earlier
            // message already caused a throw.
            if (Errors) {
                FileInfo errFile = new FileInfo(_outputFile.FullName + ".err");
                writeErrorFile("The following validation errors were found in the generated cookbook file " + _outputFile.FullName + ":", _messages.ToString(), errFile);
                throw new Exception("Validation errors were found in the generated cookbook file.\r\nSee '" + errFile.FullName + "' for details.");
            } 
        }

        /// <summary>
        /// Reads the input line by line in the system default code page and skips the first line as
        /// a header. A row error is recorded with its line number and reading continues, so one run
        /// reports every bad row.
        /// </summary>
        private void parseInputFile(Cookbook cookbook) {
            StreamReader r = null;
            try {
                r = new StreamReader(_inputFile.FullName, Encoding.Default);
                String data;
                int lineNumber = 0;
                while ((data = r.ReadLine()) != null) {
                    lineNumber++;

                    if (lineNumber == 1) {
                        // The header line is skipped.
                    }
                    else {
                        RecipeHeader recipe;
                        String[] atoms = data.Split(_tabDelimiter);

                        // Rows with fewer than 24 tab-separated fields are rejected, and fields
                        // beyond 24 are ignored; an empty line splits into one field and is
                        // rejected as well.
                        if (atoms.Length < 24) {
                            addParseError(lineNumber, "Unexpected line length of " + atoms.Length + ".  Expecting 24.");
                        }
                        else {

                            // Double quotes are removed anywhere in each field, not only at the
                            // ends, so "Fries" becomes Fries.
                            for (int i = 0; i < atoms.Length; i++ ) {
                                atoms[i] = atoms[i].Replace("\"", "");
                            }
                            // The model code is upper-cased before lookup, and TORNADO is looked
                            // up as NGC.
                            atoms[0] = atoms[0].ToUpper();
                            if ("TORNADO".Equals(atoms[0])) atoms[0] = "NGC";
                            
                            recipe = cookbook.NewRecipe();
                            // Any exception from parseRecipe becomes a parse error for this line,
                            // and the next row is still read.
                            try {
                                parseRecipe(recipe, atoms);
                            }
                            catch (Exception ex) {
                                addParseError(lineNumber, ex.Message);
                            }
                        }
                    }
                    

                }
            }
            finally {
                if (r != null) r.Close();
            }
        }

        /// <summary>
        /// Fills the recipe and its detail by field position: 0 model, 1 name, 2 cook time, 3
        /// description, 4 events, 6 cook temperature, 8 IR temperature, 10 course type, 11 dish
        /// type, 12 to 21 text details, 22 image location and 23 keywords; fields 5, 7 and 9 are
        /// not read. An invalid field throws and ends the row. Most checks also record a validation
        /// message first, so one bad field can appear twice: once as a validation message and once
        /// as a parse error with its line number.
        /// </summary>
        private void parseRecipe(RecipeHeader recipe, String[] atoms) {
            RecipeDetail detail = recipe.InitializeDetail();

            // Common data elements.
            recipe.OvenModel = OvenModelProvider.Instance.GetOvenModel(atoms[0]);
            recipe.Name = atoms[1];

            // The cook time needs exactly one colon: 05:30 gives 5 minutes 30 seconds, minutes
            // above 59 carry over so 90:00 becomes 1 hour 30 minutes, and 1:02:03 fails because it
            // splits into three parts.
            String[] cookTimeParts = atoms[2].Split(_colonDelimiter);
            if (cookTimeParts.Length != 2) {
                throw new Exception("Invalid cook time value of '" + atoms[2] + "'.  Expecting 00:00 format.");
            }

            try {
                int minutes = Int32.Parse(cookTimeParts[0]);
                int seconds = Int32.Parse(cookTimeParts[1]);
                detail.CookTime = new TimeSpan(0, minutes, seconds);
            }
            catch (Exception) {
                addValidationError("Invalid cook time value of '" + atoms[2] + "'.  Expecting 00:00 format.  Invalid integer values.");
                throw new Exception("Invalid cook time value of '" + atoms[2] + "'.  Expecting 00:00 format.  Invalid integer values.");
            }

            try {
                // Field 6 must be a whole number, taken as degrees Fahrenheit.
                int cookTemp = Int32.Parse(atoms[6]);
                detail.CookTemperature = Temperature.InFahrenheit(cookTemp);
            }
            catch (Exception) {
                addValidationError("Invalid cook temp of '" + atoms[6] + "'.  Expecting integer value.");
                throw new Exception("Invalid cook temp of '" + atoms[6] + "'.  Expecting integer value.");
            }

            try {
                int cookTemp = 0;
                // A blank IR temperature is stored as 0 °F; any other value must parse as an
                // integer.
                if (atoms[8].Equals("") == false) cookTemp = Int32.Parse(atoms[8]);
                detail.IRCookTemperature = Temperature.InFahrenheit(cookTemp);
            }
            catch (Exception) {
                addValidationError("Invalid IR cook temp of '" + atoms[8] + "'.  Expecting integer value.");
                throw new Exception("Invalid IR cook temp of '" + atoms[8] + "'.  Expecting integer value.");
            }


            try {
                // Both a blank field and a value the lookup does not know fail; the outer catch
                // replaces either inner message with a shorter one, while the inner validation
                // message stays recorded.
                recipe.CourseType = CCDictionary.Instance.LookupCourseType(atoms[10]);
                if (atoms[10].Length > 0 && recipe.CourseType == null) {
                    addValidationError("Invalid course type value of '" + atoms[10] + "' for recipe " + recipe.Name);
                    throw new Exception("Invalid course type value of '" + atoms[10] + "' for recipe " + recipe.Name);
                }

                if (atoms[10].Length == 0) {
                    addValidationError("Course Type is Blank for recipe " + recipe.Name);
                    throw new Exception("Course Type is Blank for recipe " + recipe.Name);
                }
            }
            catch (Exception) {
                throw new Exception("Invalid course type value of '" + atoms[10] + "'.");
            }

            try {
                // Dish type follows the same rules as course type, using field 11.
                recipe.DishType = CCDictionary.Instance.LookupDishType(atoms[11]);
                if (atoms[11].Length > 0 && recipe.DishType == null) {
                    addValidationError("Invalid dish type value of '" + atoms[11] + "' for recipe " + recipe.Name);
                    throw new Exception("Invalid dish type value of '" + atoms[11] + "' for recipe " + recipe.Name);
                }

                if (atoms[11].Length == 0) {
                    addValidationError("Dish Type is Blank for recipe " + recipe.Name);
                    throw new Exception("Dish Type is Blank for recipe " + recipe.Name);
                }
            }
            catch (Exception) {
                throw new Exception("Invalid dish type value of '" + atoms[11] + "'.");
            }

            // Recipe events.
            parseRecipeEvents(recipe, detail, atoms);

            // Optional details.
            detail.Description = atoms[3];
            detail.Vessel = atoms[12];
            detail.RecipeFoodSource = atoms[13];
            detail.FoodManufacturer = atoms[14];
            detail.FoodProductCode = atoms[15];
            detail.Weight = atoms[16];
            detail.Quantity = atoms[17];
            detail.StartingState = atoms[18];
            detail.RecipePrep = atoms[19];
            detail.RecipeProcess = atoms[20];
            detail.Comments = atoms[21];

            // Keywords.
            String[] keywordArray = atoms[23].Split(_commaDelimiter, StringSplitOptions.RemoveEmptyEntries);
            // Keywords are comma separated with empty entries dropped, so "hot,,fast" gives two
            // keywords; surrounding spaces are kept.
            foreach (String k in keywordArray) {
                recipe.AddKeyword(new Keyword(k));
            }


            // The image location in field 22 is optional. When present, the image is downloaded,
            // stored as Base64 and decoded back into a picture, and any failure rejects the row.
            String imagePath = atoms[22];
            if (imagePath.Length > 0) {
                try {
                    detail.Base64Image = getBase64Image(imagePath);
                    detail.Picture = CookbookParserUtils.LoadBase64Image(detail.Base64Image);
                }
                catch (Exception ex) {
                    addValidationError("Error processing image at '" + imagePath + "'.  " + ex.Message);
                    throw new Exception("Error processing image at '" + imagePath + "'.  " + ex.Message);
                }
            }
            // Both rack flags are always set false for recipes read from this file.
            detail.OscRackOn = false;
            detail.OscRackSelectionOn = false;
        }

        /// <summary>
        /// Field 4 holds pipe-separated events, each a comma list of event number, percent time and
        /// power values. Events are first placed by their number, so their order in the field
        /// doesn't matter: "2,60,0,100,0|1,40,100,0,0" runs event 1 at 40% and then event 2 at 60%.
        /// A number that isn't an integer, or lies below 1 or above the event count, is reported as
        /// an invalid event number.
        /// </summary>
        private void parseRecipeEvents(RecipeHeader recipe, RecipeDetail detail, String[] atoms) {
            String eventAtom = atoms[4];
            String[] events = eventAtom.Split(_pipeDelimiter);

            if (events.Length == 0) throw new Exception("No event data present.");

            String[] eventArray = new String[events.Length];

            try {
                foreach (String e in events) {
                    String[] atomArray = e.Split(_commaDelimiter);
                    int eventNum = Int32.Parse(atomArray[0]);
                    eventArray[eventNum - 1] = e;
                }
            }
            catch (Exception) {
                addValidationError("Event data contains invalid event number.");
                throw new Exception("Event data contains invalid event number.");
            }

            //
            // Determine the cook modes present for this recipe's oven model.
            //
            Boolean wave = false;
            Boolean air = false;
            Boolean topAir = false;
            Boolean bottomAir = false;
            // Which power values are read depends on the cook modes the oven model lists, matched
            // by ID regardless of case.
            foreach (OvenCookMode cookMode in recipe.OvenModel.OvenCookModes) {
                if (cookMode.ID.ToUpper().Equals("WAVE")) wave = true;
                if (cookMode.ID.ToUpper().Equals("AIR")) air = true;
                if (cookMode.ID.ToUpper().Equals("TOPAIR")) topAir = true;
                if (cookMode.ID.ToUpper().Equals("BOTTOMAIR")) bottomAir = true;
            }

            int timeTotal = 0;
            // Each event needs at least five comma values even when the model uses fewer of them.
            foreach (String e in eventArray) {
                String[] atomArray = e.Split(_commaDelimiter);
                if (atomArray.Length < 5) {
                    addValidationError("Event data invalid.  Expecting at least 5 integer values per event.");
                    throw new Exception("Event data invalid.  Expecting at least 5 integer values per event.");
                }

                RecipeEvent recipeEvent = detail.NewRecipeEvent();
                
                // First atom is the event number, which we skip.
                
                // Next value is percent time.
                try {
                    // Percent times are summed over all events, and the total is checked after the
                    // loop.
                    recipeEvent.PercentTime = Int32.Parse(atomArray[1]);
                    timeTotal += recipeEvent.PercentTime;
                }
                catch (Exception) {
                    addValidationError("Event data invalid.  Non-integer percent time value of '" + atomArray[1] + "'.");
                    throw new Exception("Event data invalid.  Non-integer percent time value of '" + atomArray[1] + "'.");
                }

                // Cook Mode percent power values.  Note the order below.
                OvenCookMode cookMode;
                RecipeCookMode recipeCookMode;
                // The third value is WAVE power, the fourth is used for both AIR and TOPAIR power,
                // and the fifth is BOTTOMAIR power; a value for a mode the model lacks is not
                // read.
                if (wave) {
                    cookMode = recipe.OvenModel.LookupOvenCookMode("WAVE");
                    recipeCookMode = recipeEvent.GetRecipeCookMode(cookMode);
                    try {
                        recipeCookMode.PercentPower = Int32.Parse(atomArray[2]);
                    }
                    catch (Exception) {
                        addValidationError("Event data invalid.  Non-integer WAVE power of '" + atomArray[2] + "'.");
                        throw new Exception("Event data invalid.  Non-integer WAVE power of '" + atomArray[2] + "'.");
                    }
                }

                if (air) {
                    cookMode = recipe.OvenModel.LookupOvenCookMode("AIR");
                    recipeCookMode = recipeEvent.GetRecipeCookMode(cookMode);
                    try {
                        recipeCookMode.PercentPower = Int32.Parse(atomArray[3]);
                    }
                    catch (Exception) {
                        addValidationError("Event data invalid.  Non-integer AIR power of '" + atomArray[3] + "'.");
                        throw new Exception("Event data invalid.  Non-integer AIR power of '" + atomArray[3] + "'.");
                    }
                }

                if (topAir) {
                    cookMode = recipe.OvenModel.LookupOvenCookMode("TOPAIR");
                    recipeCookMode = recipeEvent.GetRecipeCookMode(cookMode);
                    try {
                        recipeCookMode.PercentPower = Int32.Parse(atomArray[3]);
                    }
                    catch (Exception) {
                        addValidationError("Event data invalid.  Non-integer TOPAIR power of '" + atomArray[3] + "'.");
                        throw new Exception("Event data invalid.  Non-integer TOPAIR power of '" + atomArray[3] + "'.");
                    }                
                }

                if (bottomAir) {
                    cookMode = recipe.OvenModel.LookupOvenCookMode("BOTTOMAIR");
                    recipeCookMode = recipeEvent.GetRecipeCookMode(cookMode);
                    try {
                        recipeCookMode.PercentPower = Int32.Parse(atomArray[4]);
                    }
                    catch (Exception) {
                        addValidationError("Event data invalid.  Non-integer BOTTOMAIR power of '" + atomArray[4] + "'.");
                        throw new Exception("Event data invalid.  Non-integer BOTTOMAIR power of '" + atomArray[4] + "'.");
                    }
                }
            }

            // Events of 40 and 60 pass; events of 40 and 50 fail with "Time percentages total 90".
            if (timeTotal != 100) {
                addValidationError("Event data invalid.  Time percentages total " + timeTotal + ".  Expecting 100%.");
                throw new Exception("Event data invalid.  Time percentages total " + timeTotal + ".  Expecting 100%.");
            }
        }

        /// <summary>
        /// Formats one row error as "Parse error on line N: message" followed by CR LF.
        /// </summary>
        private void addParseError(int linenumber, String message) {
            _messages.Append("Parse error on line ");
            _messages.Append(linenumber);
            _messages.Append(": ");
            _messages.Append(message);
            _messages.Append("\r\n");
        }

        /// <summary>
        /// Appends the message straight after the "XML Validation error " prefix, ending it with CR
        /// LF.
        /// </summary>
        private void addValidationError(String message) {
            _messages.Append("XML Validation error ");
            _messages.Append(message);
            _messages.Append("\r\n");
        }

        /// <summary>
        /// Replaces the given file with the header line, if there is one, followed by the messages.
        /// A write failure is rethrown wrapped, with the original as its inner exception, and the
        /// writer is flushed and closed in every case.
        /// </summary>
        private void writeErrorFile(String header, String messages, FileInfo file) {
            if (file.Exists) file.Delete();
            StreamWriter w = null;
            try {
                w = new StreamWriter(file.FullName);
                if (header != null) w.WriteLine(header);
                w.Write(messages);
            }
            catch (Exception ex) {
                throw new Exception("Error writing error file (ironic)", ex);
            }
            finally {
                if (w != null) {
                    w.Flush();
                    w.Close();
                }
            }
        }

        /// <summary>
        /// Fetches the bytes at url through WebClient and returns them Base64 encoded; download
        /// errors propagate to the catch in parseRecipe.
        /// </summary>
        private String getBase64Image(String url) {
            using WebClient wc = new WebClient();

            // This should throw an exception on any error condition, which
            // is what we wanted anyway.
            byte[] b = wc.DownloadData(url);
            return Convert.ToBase64String(b);
        }
    }
}
