using System;

namespace Sample
{
    public abstract class Shape
    {
        public abstract double Area();

        public virtual string Describe()
        {
            return "shape";
        }
    }

    public class Circle : Shape
    {
        private double radius;

        public Circle(double radius)
        {
            this.radius = radius;
        }

        public override double Area()
        {
            return Math.PI * radius * radius;
        }

        public override string Describe()
        {
            return "circle";
        }
    }

    public class Square : Shape
    {
        private double side;

        public Square(double side)
        {
            this.side = side;
        }

        public override double Area()
        {
            return side * side;
        }
    }
}
