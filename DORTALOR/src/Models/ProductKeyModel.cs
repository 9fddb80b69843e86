/*
 * The keys on sale for one product, as the keycode store shows them.
 */
using DORTALOR.Api.Model;

namespace DORTALOR.Models
{
    public class ProductKeyModel
    {
        public ProductModel Product { get; set; }
        public List<ProductKey> Keys { get; set; }
    }

    public class ProductModel
    {
        public byte[] Icon { get; set; }
        public string Name { get; set; }
        public string MinionProductName { get; set; }
    }
}
