namespace ASLServer.FunctionClasses.Helpers_and_Utils.Miscellaneous
{
    public static class ArrayHelper
    {

        /// <summary>
        /// Grabs a column from a 2d rectangular array.
        /// </summary>
        /// <typeparam name="T">utilizes template to determine datatype in array</typeparam>
        /// <param name="data">data where a rectanglar method is considered</param>
        /// <param name="colNumber"></param>
        /// <returns></returns>
        public static T[] GetColumn<T>(T[,] data, int colNumber)
        {
            //Method casts array as enumerable and performs a select,
            //iterates through the rows of the array to get a colNumber's ending row.
            return (from x in Enumerable.Range(0, data.GetLength(0))
                    select data[x, colNumber])
                    .ToArray();
        }

        /// <summary>
        /// Grabs a row from a 2d rectangular array.
        /// </summary>
        /// <typeparam name="T">utilizes template to determine datatype in array</typeparam>
        /// <param name="data">data where a rectanglar method is considered</param>
        /// <param name="rowNumber"></param>
        /// <returns></returns>
        public static T[] GetRow<T>(T[,] data, int rowNumber)
        {
            //Method casts array as enumerable and performs a select,
            //iterates through the cols of the array to reach a rowNumber's ending col.
            return (from x in Enumerable.Range(0, data.GetLength(1))
                    select data[rowNumber, x])
                    .ToArray();
        }
    }
}
