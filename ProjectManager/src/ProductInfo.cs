/*
 * Reports a fixed product identity: it always says the product is Plant 3D, returns one fixed
 * product name, and builds an application title by joining a name and a version with a single
 * space.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace Autodesk.ProcessPower.ProjectManager
{
   [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
   public class ProductInfo
   {
      #region Public Methods

      public static bool isProductPlant3D()
      {
         return true;
      }

      public static string GetProductName()
      {
         return "AutoCAD Plant 3D";
      }

      public static string GetApplicationTitle(string sProductName, string sProductVersion)
      {
         // DO NOT USE THIS METHOD FROM MSI!!!
         return string.Format("{0} {1}", sProductName, sProductVersion);
      }

      /// <summary>
      /// Uses the fixed product name from GetProductName.
      /// </summary>
      public static string GetApplicationTitle(string sProductVersion)
      {
         return GetApplicationTitle(GetProductName(), sProductVersion);
      }

      #endregion
   }
}
