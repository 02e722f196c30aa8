/*
 * Low-level byte channel to an oven: write a buffer, read one back.
 */
using ChefCommPlus.Memento;

namespace ChefCommPlus.Device
{
  public interface OvenCommDriver
  {
    void Write(byte[] data);
    byte[] Read();
  }
}
