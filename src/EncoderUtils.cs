using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;

namespace ChefCommPlus.Device
{
	public class EncoderUtils
	{
		/// <summary>
		/// Fills the array with one default 16-byte recipe per slot. Only whole slots are filled,
		/// so a size of 40 gives two recipes and leaves the last 8 bytes zero.
		/// </summary>
		public static byte[] InitializeRecipesArray(int arraySize, OvenType ovenType)
		{
			int byteTableSize = 16;
			int numRecipes = arraySize / byteTableSize;

			byte[] recipes = new byte[arraySize];
			byte[] defaultRecipeBuffer = getDefaultRecipeBuffer(ovenType);

			for (int i = 0; i < numRecipes; i++)
			{
				defaultRecipeBuffer.CopyTo(recipes, (i * byteTableSize));
			}

			return recipes;
		}

		/// <summary>
		/// Returns a new 16-byte array on every call, so callers may write into it freely. Any oven
		/// type other than OSC or IR gets the third layout.
		/// </summary>
		public static byte[] getDefaultRecipeBuffer(OvenType ovenType)
		{
			byte[] defaultData;

			if (ovenType == OvenType.OSCOven)
			{
				defaultData = new byte[] { 0x00, 0x00, 1, 100, 10, 0x00, 10, 0x00, 10, 0x00, 10, 1, 0x00, 1, 0xFF, 0xFF };
			}
			else if (ovenType == OvenType.IROven)
			{
				defaultData = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 1, 0x00, 1, 0x00, 1, 0x00, 1, 0x00, 1, 0x00, 1 };
			}
			else
			{
				defaultData = new byte[] { 0x00, 0x00, 0x00, 1, 0x00, 1, 0x00, 1, 0x00, 1, 0x00, 1, 0x00, 1, 0xFF, 0xFF };
			}


			return defaultData;
		}

		/**
		 * Initializes the name array with white space.
		 * @param arraySize
		 * @return
		 */
		public static byte[] InitializeNamesArray(int arraySize, byte pad = 32)
		{

			// Each 16-byte name slot gets 12 pad bytes, and the rest come from populateBuffer.
			// Bytes after the last whole slot stay zero.
			byte[] names = new byte[arraySize];
			int numNames = names.Length / 16;

			for (int i = 0; i < numNames; i++)
			{
				byte[] name = ByteUtils.populateBuffer(16, 1);

				for (int j = 0; j < 12; j++)
					name[j] = pad;

				name.CopyTo(names, i * 16);
			}

			return names;
		}

		/**
		 * Concatenates the input Name list to a
		 * space padded array of size displayNumberChars * displayNumberRows.
		 * 
		 * @param itemNames
		 * @param rev
		 * @return
		 */
		public static string BuildDisplayNameString(List<string> itemNames, OvenRevision rev)
		{
			// Rows beyond the supplied names are filled as empty strings, so the row count always
			// comes from the model. Names past that count are dropped.
			string[] names = itemNames.ToArray();
			StringBuilder str = new StringBuilder();
			for (int i = 0; i < rev.OvenModel.NumItemLabelRows; i++)
			{
				string nameDisplay = "";
				if (i < names.Length)
				{
					nameDisplay = names[i];
				}

				if (nameDisplay.Length > rev.OvenModel.NumItemLabelCharactersPerRow)
					str.Append(nameDisplay.Substring(0, rev.OvenModel.NumItemLabelCharactersPerRow));
				else
				{
					// This model type gets the short name without padding, so its rows are not
					// fixed width.
					if (OvenModel.GetModelType(rev.OvenModel.OvenModelID) == OvenModel.ModelType.SCC210MVGroupABC)
					{
						str.Append(nameDisplay);
					}
					else
					{
						str.Append(nameDisplay.PadRight(rev.OvenModel.NumItemLabelCharactersPerRow, ' '));
					}
				}
			}

			return str.ToString();
		}

		/**
		 * Processes a recipe to an array of bytes suitable for transmission. The first
		 * two bytes will be cook time, after that comes the events.
		 * 
		 * @param recipe
		 */
		public static byte[] processRecipe(ItemMemento recipe, OvenType ovType)
		{

			// The events and cook time are written over a copy of the default buffer, so any byte
			// left unwritten keeps its default value.
			byte[] retVal = getDefaultRecipeBuffer(ovType);

			int totalCookTime = recipe.Recipe.CookTime;
			int minutes = totalCookTime / 60;
			int seconds = totalCookTime % 60;

			// For every oven type except DH, the first two bytes are minutes and seconds. For
			// example, 150 s is written as 2 and 30.
			if (ovType != OvenType.DHOven)
			{
				retVal[0] = ByteUtils.setOneByte(minutes);
				retVal[1] = ByteUtils.setOneByte(seconds);
			}

			if (ovType == OvenType.IROven && recipe.Recipe.IRCookTemperatureEntry != null)
			{
				int cookTemp = recipe.Recipe.IRCookTemperatureEntry.Fahrenheit;
				// On IR ovens the temperature in bytes 2-3 is written before the events, and the
				// events start at byte 4.
				byte[] temp = ByteUtils.setNBytes(2, cookTemp);
				temp.CopyTo(retVal, 2);
			}

			// On OSC ovens the rack flag goes in byte 2, and the event placement below writes its
			// first event at byte 3.
			if (ovType == OvenType.OSCOven)
			{
				bool rackOn = recipe.Recipe.OscRackOn;
				byte rackOnParam = ByteUtils.setOneByte(1);

				if (rackOn == false)
					rackOnParam = ByteUtils.setOneByte(0);

				retVal[2] = rackOnParam;
			}

			IList<EventMemento> eventArray = recipe.Recipe.Events;

			// Starting the count at 1 puts the first event after the two-byte cook time. DH starts
			// at 0 because its time comes after the events.
			int count = 0;
			if (ovType != OvenType.DHOven)
				count = 1;

			foreach (EventMemento myEvent in eventArray)
			{
				byte[] eventBytes = processEvent(myEvent, ovType);

				// Each event is 2 bytes. On IR the offset is count*2+2, so the first event lands
				// at byte 4. On OSC it is count*2+1, so the first event lands at byte 3. Each
				// event must fit inside the 16-byte buffer.
				if (ovType == OvenType.IROven)
					eventBytes.CopyTo(retVal, (count * eventBytes.Length) + 2);
				else if (ovType == OvenType.OSCOven)
					eventBytes.CopyTo(retVal, (count * eventBytes.Length) + 1);
				else
					eventBytes.CopyTo(retVal, (count * eventBytes.Length));

				count++;
			}

			// DH Oven appends the cooktime to the end of recipe
			if (ovType == OvenType.DHOven)
			{
				// Minutes then seconds, in the two bytes after the last event.
				retVal[count * 2] = ByteUtils.setOneByte(minutes);
				retVal[count * 2 + 1] = ByteUtils.setOneByte(seconds);
			}

			return retVal;
		}

		// bit masks for setting single byte containing both oven and air
		private static int AIR_MASK = 15;
		/// <summary>
		/// On non-OSC ovens the wave power fills the high nibble and the air power the low nibble
		/// of one byte.
		/// </summary>
		private static int WAVE_MASK = 240;

		/**
		 * each event takes two bytes to encode (duty cycle,
		 * combined wave and air power)
		 * 
		 * @param event
		 * @return
		 */
		private static byte[] processEvent(EventMemento myEvent, OvenType ovType)
		{
			byte[] retVal = new byte[2]; // size of event

			// set duty cycle
			retVal[0] = ByteUtils.setOneByte(myEvent.PercentTime);

			IList<CookModeMemento> modes = myEvent.CookModes;
			// -1 marks a mode that the event does not contain. If neither mode is present, this
			// value goes through the scaling below.
			int powerWave = -1;
			int powerAir = -1;

			foreach (CookModeMemento mode in modes)
			{
				switch (mode.Type)
				{
					case "WAVE":
						powerWave = mode.PercentPower;
						break;
					case "AIR":
						powerAir = mode.PercentPower;
						break;
				}
			}

			if (ovType == OvenType.OSCOven)
			{
				// OSC encodes only the air power, in steps of 5%. For example, 60% becomes 12, and
				// the wave power is forced to 0.
				powerWave = 0;
				powerAir = powerAir / 5;
			}
			else
			{
				// Integer division drops the units digit, so 55% is encoded the same as 50%.
				powerWave = powerWave / 10 * 16; // convert 90%, 80%, 70% 50%, 60%
													// to 144, 128, 112, 80, 96
				powerAir = powerAir / 10; // convert 90%, 80% , 70% 50%, 60% to 9, 8, 7,
											// 5, 6
				powerWave &= WAVE_MASK;
				powerAir &= AIR_MASK;
			}

			retVal[1] = ByteUtils.setOneByte(powerWave + powerAir);

			return retVal;
		}

		/**
		 * returns twos compliment of all bytes in array
		 * @param smartCardArray
		 * @return
		 */
		public static byte twosComplement(byte[] smartCardArray)
		{
			byte chkSum = 0;

			for (int i = 0; i < smartCardArray.Length; i++)
			{
				chkSum += smartCardArray[i];
			}

			// Returns the two's complement of the 8-bit sum, so the sum of the bytes plus this
			// value wraps to 0. For example, a sum of 0x10 gives 0xF0.
			chkSum = (byte)(~(chkSum) + 1);

			return chkSum;
		}
	}
}
