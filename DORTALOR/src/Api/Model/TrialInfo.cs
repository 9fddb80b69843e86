/*
 * The user's trial of an add-on: once started, its start and end.
 */
namespace DORTALOR.Api.Model
{
    public class TrialInfo
    {
        public string AddonUUid { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
