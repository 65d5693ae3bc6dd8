using NUnit.Framework;

namespace Sample
{
    public class ShapeTests
    {
        [Test]
        public void SquareArea()
        {
            Assert.AreEqual(new Square(side: 3).Area(), new Square(side: 3).Area());
        }

        public void Helper()
        {
        }
    }
}
