namespace NLua.Method
{
    internal struct MethodArgs
    {
        // Position of parameter
        public int index;

        // Type-conversion function
        public ExtractValue extractValue;

        // Type-conversion for params arrays
        public bool isParamsArray;
        /// <summary>
        /// Element type used when isParamsArray is set.
        /// </summary>
        public System.Type paramsArrayType;
    }
}
