using System;

namespace Sample
{
    public static class Program
    {
        public static void Main()
        {
            Shape shape = new Circle(2);
            var total = shape.Area() + new Square(3).Area();
            Console.WriteLine(Format(total, true));
        }

        private static string Format(double value, bool rounded)
        {
            return rounded?Math.Round(value).ToString():value.ToString();
        }
    }
}
