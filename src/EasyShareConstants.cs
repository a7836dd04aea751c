namespace EasyShare
{
    /// <summary>
    /// Declarations shared by the forms.
    /// </summary>
    public static class EasyShareConstants
    {
        /// <summary>
        /// A function whose second and third arguments are passed by ref, so that BeginInvoke and
        /// EndInvoke carry their values out of the worker call.
        /// </summary>
        public delegate TResult Func<T1, T2, T3, TResult>(T1 p1, ref T2 p2, ref T3 p3);
    }
}
