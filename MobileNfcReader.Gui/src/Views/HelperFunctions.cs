/*
 * Helper that walks the visual tree from an element toward the root and reports whether the
 * element or any ancestor has an exact given type.
 */
using System;
using System.Windows;

namespace MobileNfcReader.Gui.Views
{
  class HelperFunctions
  {
    // Searches the visual tree upwards, starting at objectOfInterest itself,
    // for an element of exactly the type typeOfInterest.
    static public bool SearchForSpecificTypeUpwards(DependencyObject objectOfInterest, Type typeOfInterest)
    {
      if (objectOfInterest == null)
      {
        throw new ArgumentNullException();
      }

      // Type matches --> true
      if (objectOfInterest.GetType() == typeOfInterest)
      {
        // The comparison is exact, so derived types do not match. Searching for typeof(Window)
        // from inside the main window, which is a MainView, returns false.
        return true;
      }
      
      // Check parent structure
      DependencyObject doParent = System.Windows.Media.VisualTreeHelper.GetParent(objectOfInterest);

      // We reach the top of the tree without finding the types
      if (doParent == null)
      {
        return false;
      }

      // One recursive call per ancestor, so the depth grows with the height of the tree.
      return SearchForSpecificTypeUpwards(doParent, typeOfInterest);
    }
  }
}
