/*
 * The sign-in reply, where result "ok" means id and secret become the credentials, plus disabled
 * add-on entries and product version updates.
 */
namespace DORTALOR.Api.Model
{
    public class MinionLoginResult
    {
        public string result { get; set; }
        public string id { get; set; }
        public string sig { get; set; }
        public string secret { get; set; }
    }

    public class MinionAddonUUID
    {
        public string addonuuid { get; set; }
    }

    public class MinionProductUpdate
    {
        public int ProductId { get; set; }
        public string Version { get; set; }
    }
}
