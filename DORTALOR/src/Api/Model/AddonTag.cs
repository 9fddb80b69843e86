/*
 * Links one tag to an add-on by its UUID.
 */
namespace DORTALOR.Api.Model
{
    public class AddonTag
    {
        public string AddonUUid { get; set; }
        public string Tag { get; set; }
    }
}
