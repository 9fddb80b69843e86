namespace DORTALOR.Core.Constants
{
    public static class ConstantsPatcher
    {
        private static string PatcherHost => DORTALOR.Constants.StubUrl != null ? DORTALOR.Constants.StubUrl.TrimEnd('/') + "/" : "https://cdn.updates.example/";

        /// <summary>
        /// Base URL of each product's update files, by product id.
        /// </summary>
        public static Dictionary<int, string> PatcherURLs => new()
        {
            [7] = PatcherHost,
            [8] = PatcherHost,
            [9] = PatcherHost,
        };
    }
}
