namespace SyreLin
{
    public class Xyz
    {
        public string filename { get; set; }

        public class RootObject
        {
            public Xyz xyz { get; set; }
        }
    }
}
