/*
 * Declares an empty class that has only a parameterless constructor.
 */
namespace ChefCommPlus.Device
{
	/// <summary> OvenMenuImportExport
	/// </summary>
	public class OvenMenuImportExport
	{
		public OvenMenuImportExport()
		{
		}
	}
}
