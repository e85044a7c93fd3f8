namespace MuQ
{
    /// <summary>
    /// Sub-category numbers that MuQ_Component's constructor turns into an exposure.
    /// </summary>
    public static class Glob
    {
        public static class MuQSubD
        {
            /// <summary>
            /// The unroll components' panel, the one layer C uses.
            /// </summary>
            public const int Modeler = 5;
        }
    }
}
