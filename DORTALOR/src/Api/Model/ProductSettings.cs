/*
 * A product's local settings, saved as JSON in DortaLorSettings.ProductSettings.
 */
namespace DORTALOR.Api.Model
{
    public class ProductSettings
    {
        public string Path { get; set; } = "";
        public string ExePath { get; set; } = "";
    }
}
