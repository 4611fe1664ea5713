/*
 * Copies one column or one row of a rectangular 2D array into a new 1D array, walking dimension 0
 * for a column and dimension 1 for a row.
 */
namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.Miscellaneous
{
    public static class ArrayHelper
    {
        public static T[] GetColumn<T>(T[,] data, int colNumber)
        {
            return Enumerable.Range(0, data.GetLength(0)).Select(x => data[x, colNumber]).ToArray();
        }

        public static T[] GetRow<T>(T[,] data, int rowNumber)
        {
            return Enumerable.Range(0, data.GetLength(1)).Select(x => data[rowNumber, x]).ToArray();
        }
    }
}
