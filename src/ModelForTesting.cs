/*
 * Plain data class holding a brand id and model year, both as strings.
 */
namespace Infrastructure.Core
{
    public class ModelForTesting
    {
        public string BrandId { get; set; }
        public string ModelYear { get; set; }
    }
}
