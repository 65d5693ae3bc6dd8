/*
 * Checks that the locator stores each service under the type argument given to Register and fills
 * its typed UndoRedoService slot from an interface registration. On every registration it raises
 * ServiceRegistered with the old and new service.
 */
using System.Collections.Generic;
using Telerik.Windows.Diagrams.Core;
using Xunit;

namespace Controls.Tests.Part035
{
    public class ServiceLocatorTests
    {
        [Fact]
        public void RegisteredServiceIsFoundByTypeAndInItsSlot()
        {
            var locator = new ServiceLocator(null, null);
            var events = new List<ServiceRegisterEventArgs>();
            locator.ServiceRegistered += (s, e) => events.Add(e);
            var first = new UndoRedoService();
            var second = new UndoRedoService();

            locator.Register<IUndoRedoService>(first);
            // A second registration under the same interface replaces the first, and the event
            // reports the first as OldService.
            locator.Register<IUndoRedoService>(second);

            Assert.Same(second, locator.GetService<IUndoRedoService>());
            Assert.Same(second, ((IGraphServiceLocator)locator).UndoRedoService);
            Assert.Null(events[0].OldService);
            Assert.Same(first, events[1].OldService);
            Assert.Same(second, events[1].NewService);
        }

        [Fact]
        public void ConcreteRegistrationLeavesTheSlotEmpty()
        {
            var locator = new ServiceLocator(null, null);

            // Without a type argument the key is the concrete class, so the IUndoRedoService slot
            // stays empty; an interface that was never registered also gives null.
            locator.Register(new UndoRedoService());

            Assert.NotNull(locator.GetService<UndoRedoService>());
            Assert.Null(((IGraphServiceLocator)locator).UndoRedoService);
            Assert.Null(locator.GetService<IGroupService>());
        }
    }
}
