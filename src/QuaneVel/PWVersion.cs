namespace QuaneVel
{
    internal static class PWVersion
    {
        /// <summary>
        /// Const strings are copied into callers when compiled, so changes require recompiling
        /// them.
        /// </summary>
        public const string CVERSION = "6.1.0.15";
        public const string CCOMPANY = "QuaneVel Consortium e.V.";
        public const string CPRODUCT = "QuaneVel";
        public const string CCOPYRIGHT = "Copyright © QuaneVel Consortium e.V.";
    }
}
