/*
 * Advert carries one filename; RootObject wraps a single Advert under xyz.
 */
namespace SyreLin
{
    public class Advert
    {
        public string filename { get; set; }

        public class RootObject
        {
            public Advert xyz { get; set; }
        }
    }
}
