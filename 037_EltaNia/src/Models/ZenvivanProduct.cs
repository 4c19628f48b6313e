/*
 * Pairs a product's string Id with its Name.
 */
namespace EltaNia.Models
{
    public class ZenvivanProduct
    {
        public string Id { get; set; }
        public string Name { get; set; }

    }
}
