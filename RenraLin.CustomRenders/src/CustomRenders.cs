namespace RenraLin.CustomRenders.Map
{
    // static class we’ll call from our platform-specific projects
    public static class CustomRenders
    {
        /// <summary>
        /// Init does nothing; calling it from a platform project only makes that project reference
        /// this assembly.
        /// </summary>
        public static void Init()
        {
        }
    }
}
