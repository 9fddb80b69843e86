namespace DORTALOR.Core.StaticData
{
    public static class DortaLor
    {
        /// <summary>
        /// When set, an update check downloads the launcher's files at once instead of only listing them.
        /// </summary>
        public static bool ForceDortalorUpdate { get; set; }
    }
}
