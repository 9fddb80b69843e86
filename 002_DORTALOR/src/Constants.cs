namespace DORTALOR
{
    public static class Constants
    {
        /// <summary>
        /// DORTALOR_STUB_URL (for example http://127.0.0.1:5080) points the store API, the update
        /// hosts and the patcher URLs at the local stand-ins; unset, the code keeps its hosts.
        /// </summary>
        public static string StubUrl => Environment.GetEnvironmentVariable("DORTALOR_STUB_URL");
    }
}
