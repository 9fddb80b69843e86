/*
 * A store category: a branch with SubCategories, or a leaf whose TagsForCategory filter the add-ons.
 */
namespace DORTALOR.Api.Model
{
    public class AddonCategory
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Index { get; set; }
        public List<AddonCategory> SubCategories { get; set; }
        public List<string> TagsForCategory { get; set; }
    }
}
