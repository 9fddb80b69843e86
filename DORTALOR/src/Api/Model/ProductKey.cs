/*
 * A keycode on sale: a product's licence for a duration.
 */
namespace DORTALOR.Api.Model
{
    public class ProductKey
    {
        public string Id { get; set; }
        public int ProductId { get; set; }
        public string Product { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        public byte[] Icon { get; set; }
    }
}
