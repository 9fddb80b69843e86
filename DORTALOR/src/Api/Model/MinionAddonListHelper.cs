namespace DORTALOR.Api.Model
{
    public static class MinionAddonListHelper
    {
        /// <summary>
        /// Drops upgrades (add-ons that depend on another add-on of the same developer, are not
        /// owned and whose parent is not owned either). Null gives null.
        /// </summary>
        public static IEnumerable<MinionAddon> AddonListWithoutUnownedParentUpgrades(IEnumerable<MinionAddon> addons)
        {
            if (addons == null) return null;
            var list = addons.ToList();
            return list.Where(a => a.Owned || !a.GetDependencies().Any(d => list.Any(p => p.AddonUUid == d && p.Developer == a.Developer && !p.Owned)));
        }
    }
}
