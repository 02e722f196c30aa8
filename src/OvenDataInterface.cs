/*
 * Moves a whole menu to or from an oven and reports a completion percentage.
 */
using ChefCommPlus.Memento;

namespace ChefCommPlus.Device
{
  public interface OvenDataInterface
  {
    void Export(MenuMemento memento);
    MenuMemento Import();
    int getPercentComplete();
  }
}
