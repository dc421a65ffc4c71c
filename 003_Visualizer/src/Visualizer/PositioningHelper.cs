/*
 * Clamps a position between 0 and pageDimension minus controlDimension; NaN fails both comparisons
 * and becomes 0. For example, 500 with 1000 and 600 gives 400.
 */
namespace Visualizer
{
   internal static class PositioningHelper
   {
      public static double CoercePositionValue(double value, double pageDimension, double controlDimension)
      {
         if (value < 0)
         {
            return 0;
         }

         if (value > pageDimension - controlDimension)
         {
            return pageDimension - controlDimension;
         }

         if (double.IsNaN(value))
         {
            return 0;
         }

         return value;
      }
   }
}
