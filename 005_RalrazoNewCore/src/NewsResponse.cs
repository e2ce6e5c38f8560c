/*
 * Wraps news content as one raw string with no serialization attributes.
 */
namespace Ralrazo.NewCore
{
    public class NewsResponse
    {
        public string NewsData { get; set; }
    }
}
